/*
 * QuasavelLibrary.c - stand-in for the native patient model library QuasavelLibrary.
 *
 * Written for this project so that the managed wrapper src/VentBackend/QuasavelAPI.cs runs.
 * It is NOT the maker's physiology engine: it only holds a parameter table, plain scenarios
 * with chapters, one resistance-compliance lung compartment and a few textbook formulas.
 * It exports the 26 entry points the wrapper calls (cdecl).
 *
 * Build: gcc -shared -fPIC -O2 -o libQuasavelLibrary.so QuasavelLibrary.c -lm
 *
 * Config text (initModel, StreamingAssets/scenarios/id_list.csv): a header line, then lines
 * "id;value;unit;description". Scenario text (addScenario):
 *   # comment
 *   name=Shown name
 *   duration=600            (s, optional; else the sum of the chapter durations)
 *   id=value                (parameter values of the scenario, ids of the config table)
 *   [chapter Title]         (starts the next chapter, numbered 0, 1, 2 ... in order)
 *   duration=300            (s, inside a chapter: time until the next chapter in automatic mode)
 *   id=value                (values the chapter sets)
 *   reset PEEP 8            (autoset request: MV (%), PEEP (cmH2O) or FiO2 (fraction))
 * A scenario without a [chapter] section has one empty chapter.
 *
 * Units: volume ml, flow ml/s, pressure cmH2O, compliance ml/cmH2O, resistance cmH2O/(L/s).
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <math.h>

#define EXPORT __attribute__((visibility("default")))
#define INVALID (-1000000.0f)
#define MAXP 64
#define MAXSET 32
#define MAXCH 8
#define NAUTO 9
#define NMODEL 88
#define ROWS(a) ((int)(sizeof(a) / sizeof(a[0])))

/* indices of mdl_outNum_full_set, iasv_output and mdl_auto_set (same numbers as the C# enums) */
enum { O_VT, O_PMAX, O_C, O_C_LIN, O_R, O_R_INSP, O_RC_EXP, O_TOTCYCL, O_FIO2, O_PECO2, O_MVSP,
	O_HEIGHT, O_GENDER, O_P_EXP, O_P_PLAT, O_P_TP_I, O_META_VCO2, O_VCO2, O_VDE_VENT,
	O_VMAX_INSP, O_VMAX_NONLIN, O_VMAX_EXP, O_RM_DPMAX, O_RM_DPMIN, O_RM_FACTOR,
	O_CS_RC = 35, O_RS_RC = 36 };
enum { I_RATE, I_I_TO_E, I_V_T, I_VOLSET, I_PLIMIT, I_MVISCALE, I_PINSP_LIMIT };
enum { A_MV = 2, A_PEEP = 3, A_FIO2 = 4 };

typedef struct { char id[32]; float v; } Set;
typedef struct { Set set[MAXSET]; int nset; float dur; float reset[NAUTO]; } Chapter;
typedef struct { char name[64]; float dur; Set set[MAXSET]; int nset; Chapter ch[MAXCH]; int nch; } Scenario;

static struct { char id[32]; float init, cur; } par[MAXP];
static int npar;
static Scenario *scen;
static int nscen, cur_sce = -1, cur_ch, manual;
static float scen_time, ch_start, pending[NAUTO];
static float dt = 0.02f, p_base;               /* RC model: sample time (s), baseline pressure */
static float last_peco2 = 40, last_pmax, mv_offset;

/* CO2 thresholds {ppeak, high, low} (mmHg), O2 thresholds {peep, high, low, veryLow} (SpO2 %),
   PEEP/FiO2 steps {peep, fio2} */
static const float co2t[][3] = { {20, 45, 35}, {30, 48, 37}, {40, 52, 40}, {60, 58, 45} };
static const float o2t[][4] = { {5, 98, 94, 90}, {10, 96, 92, 88}, {15, 95, 90, 86}, {20, 94, 88, 85} };
static const float pf_inc[][2] = { {5, 0.3f}, {8, 0.4f}, {10, 0.5f}, {12, 0.6f}, {14, 0.8f} };
static const float pf_dec[][2] = { {14, 0.6f}, {12, 0.5f}, {10, 0.4f}, {8, 0.3f}, {5, 0.21f} };

/* ---------------------------------------------------------------- text helpers */

static char *trim(char *s)
{
	char *e;
	if ((unsigned char)s[0] == 0xEF && (unsigned char)s[1] == 0xBB && (unsigned char)s[2] == 0xBF)
		s += 3;                                 /* UTF-8 byte order mark */
	while (*s == ' ' || *s == '\t') s++;
	e = s + strlen(s);
	while (e > s && (e[-1] == ' ' || e[-1] == '\t' || e[-1] == '\r' || e[-1] == '\n')) *--e = 0;
	return s;
}

/* The whole string must be a decimal number ("-1.5"); locale independent. */
static int num(const char *s, float *out)
{
	double v = 0, sign = 1, scale = 1;
	int digits = 0;
	if (*s == '-' || *s == '+') sign = (*s++ == '-') ? -1 : 1;
	while (*s >= '0' && *s <= '9') { v = v * 10 + (*s++ - '0'); digits++; }
	if (*s == '.') {
		s++;
		while (*s >= '0' && *s <= '9') { v = v * 10 + (*s++ - '0'); scale *= 10; digits++; }
	}
	if (!digits || *s) return 0;
	*out = (float)(sign * v / scale);
	return 1;
}

/* Copy of text (caller frees) and the next line of it, in place. */
static char *dup_text(const char *t)
{
	char *b = malloc(strlen(t) + 1);
	if (b) strcpy(b, t);
	return b;
}

static char *next_line(char **p)
{
	char *l = *p, *nl;
	if (!l || !*l) return NULL;
	nl = strchr(l, '\n');
	if (nl) { *nl = 0; *p = nl + 1; } else *p = l + strlen(l);
	return trim(l);
}

/* ---------------------------------------------------------------- parameter table */

static int find(const char *id)
{
	int i;
	if (!id) return -1;
	for (i = 0; i < npar; i++)
		if (!strcmp(par[i].id, id)) return i;
	return -1;
}

static float pv(const char *id, float def)
{
	int i = find(id);
	return i < 0 ? def : par[i].cur;
}

static int setp(const char *id, float v, int initial)
{
	int i = find(id);
	if (i < 0) return 0;
	par[i].cur = v;
	if (initial) par[i].init = v;
	return 1;
}

/* Ideal body weight (kg), the same piecewise formula as QuasavelAPI.calculateIBW. */
static float ibw(void)
{
	float h = pv("height", 175), w;
	if (h <= 70) w = 0.125f * h - 0.75f;
	else if (h <= 128) w = 0.0037f * h * h - 0.4018f * h + 18.62f;
	else if ((int)pv("gender", 0) == 0) w = 0.9079f * h - 88.022f;
	else w = 0.9049f * h - 92.006f;
	return w < 1 ? 1 : w;
}

static float comp(void) { float c = pv("compliance", 50); return c < 1 ? 1 : c; }
static float res(void) { float r = pv("resistance", 10); return r < 0.1f ? 0.1f : r; }

/* ---------------------------------------------------------------- model set-up */

EXPORT short initModel(char *text)
{
	char *buf, *p, *l;
	int line = 0, ok = 1, k;
	free(scen);
	scen = NULL;
	nscen = 0; cur_sce = -1; cur_ch = 0; manual = 0; npar = 0;
	scen_time = ch_start = p_base = last_pmax = mv_offset = 0;
	last_peco2 = 40;
	for (k = 0; k < NAUTO; k++) pending[k] = -1;
	if (!text || !(buf = dup_text(text))) return 0;
	p = buf;
	while (ok && (l = next_line(&p))) {
		char *s1, *s2, *id;
		float v;
		int i;
		if (!*l || *l == '#') continue;
		line++;
		s1 = strchr(l, ';');
		if (s1) { *s1 = 0; s2 = strchr(s1 + 1, ';'); if (s2) *s2 = 0; }
		if (!s1 || !num(trim(s1 + 1), &v)) {
			if (line > 1) ok = 0;           /* the first line is the header */
			continue;
		}
		id = trim(l);
		if (!*id || strlen(id) >= sizeof(par[0].id)) { ok = 0; break; }
		if ((i = find(id)) < 0) {
			if (npar >= MAXP) { ok = 0; break; }
			i = npar++;
			strcpy(par[i].id, id);
		}
		par[i].init = par[i].cur = v;
	}
	free(buf);
	if (!ok) npar = 0;
	return (short)npar;
}

EXPORT short addScenario(char *text)
{
	Scenario s, *grown;
	Chapter *c = NULL;
	char *buf, *p, *l;
	int ok = 1, any = 0, i, k;
	if (!text || !(buf = dup_text(text))) return -1;
	memset(&s, 0, sizeof s);
	for (i = 0; i < MAXCH; i++)
		for (k = 0; k < NAUTO; k++) s.ch[i].reset[k] = -1;
	p = buf;
	while (ok && (l = next_line(&p))) {
		char *eq, *key, *val;
		float v;
		if (!*l || *l == '#') continue;
		any = 1;
		if (*l == '[') {
			if (strncmp(l, "[chapter", 8) || s.nch >= MAXCH) ok = 0;
			else c = &s.ch[s.nch++];
			continue;
		}
		if (c && !strncmp(l, "reset ", 6)) {
			key = trim(l + 6);
			val = strpbrk(key, " \t");
			if (!val) { ok = 0; break; }
			*val = 0;
			val = trim(val + 1);
			k = !strcmp(key, "MV") ? A_MV : !strcmp(key, "PEEP") ? A_PEEP : !strcmp(key, "FiO2") ? A_FIO2 : -1;
			if (k < 0 || !num(val, &v)) ok = 0;
			else c->reset[k] = v;
			continue;
		}
		if (!(eq = strchr(l, '='))) { ok = 0; break; }
		*eq = 0;
		key = trim(l);
		val = trim(eq + 1);
		if (!strcmp(key, "name")) {
			snprintf(s.name, sizeof s.name, "%s", val);
			continue;
		}
		if (!num(val, &v)) { ok = 0; break; }
		if (!strcmp(key, "duration")) {
			if (c) c->dur = v; else s.dur = v;
		} else {
			Set *set = c ? c->set : s.set;
			int *n = c ? &c->nset : &s.nset;
			if (*n >= MAXSET || !*key || strlen(key) >= sizeof(set[0].id)) { ok = 0; break; }
			strcpy(set[*n].id, key);
			set[(*n)++].v = v;
		}
	}
	free(buf);
	if (!ok || !any) return -1;
	if (s.nch == 0) s.nch = 1;
	if (!s.name[0]) snprintf(s.name, sizeof s.name, "Scenario %d", nscen + 1);
	grown = realloc(scen, (size_t)(nscen + 1) * sizeof(Scenario));
	if (!grown) return -1;
	scen = grown;
	scen[nscen] = s;
	return (short)nscen++;
}

EXPORT int getScenarioNum(void) { return nscen; }

EXPORT void printScenarioNames(unsigned char *out)
{
	int i;
	size_t n;
	if (!out) return;
	for (i = 0; i < nscen; i++) {
		n = strlen(scen[i].name);
		memcpy(out, scen[i].name, n);
		out[n] = '\n';
		out += n + 1;
	}
	*out = 0;
}

/* Applies chapter i of the current scenario and queues its reset requests for callModel. */
static void apply_chapter(int i)
{
	Chapter *c = &scen[cur_sce].ch[i];
	int k;
	for (k = 0; k < c->nset; k++) setp(c->set[k].id, c->set[k].v, 0);
	for (k = 0; k < NAUTO; k++)
		if (c->reset[k] >= 0) pending[k] = c->reset[k];
	cur_ch = i;
	ch_start = scen_time;
}

EXPORT short setScenario(int i)
{
	int k;
	if (i < 0 || i >= nscen) return 0;
	for (k = 0; k < npar; k++) par[k].cur = par[k].init;
	for (k = 0; k < NAUTO; k++) pending[k] = -1;
	cur_sce = i;
	scen_time = 0;
	mv_offset = 0;
	for (k = 0; k < scen[i].nset; k++) setp(scen[i].set[k].id, scen[i].set[k].v, 0);
	apply_chapter(0);
	return 1;
}

EXPORT float getScenarioTime(void) { return scen_time; }

EXPORT float getCurrentScenarioDuration(void)
{
	float d = 0;
	int k;
	if (cur_sce < 0) return 0;
	if (scen[cur_sce].dur > 0) return scen[cur_sce].dur;
	for (k = 0; k < scen[cur_sce].nch; k++) d += scen[cur_sce].ch[k].dur;
	return d;
}

EXPORT int getChapterCount(void) { return cur_sce < 0 ? 0 : scen[cur_sce].nch; }
EXPORT int getChapterNum(void) { return cur_ch; }

EXPORT void setChapter(short i)
{
	if (cur_sce >= 0 && i >= 0 && i < scen[cur_sce].nch) apply_chapter(i);
}

EXPORT void setManualMode(short en) { manual = en != 0; }

/* ---------------------------------------------------------------- parameters */

EXPORT short modifyParameter(float val, char *id) { return (short)setp(id, val, 0); }
EXPORT short modifyInitialParameter(float val, char *id) { return (short)setp(id, val, 1); }

EXPORT float getParameterValue(char *id)
{
	int i = find(id);
	return i < 0 ? INVALID : par[i].cur;
}

EXPORT float vml_to_vpkg(float vml, short n_sce)
{
	(void)n_sce;                                /* always the current patient */
	return vml / ibw();
}

EXPORT float getASpontRateIfPatientIsSpont(void)
{
	return pv("spont", 0) != 0 ? pv("spontrate", 0) : 0;
}

/* ---------------------------------------------------------------- per-breath model */

EXPORT float callModel(float rate, float vt_mlkg, float pinsp, float fio2, float peep, float i_to_e,
                       float time, float *out, float *out_autoSet)
{
	float C, R, rc, w, spont, tot, ie, ti, ratio, vco2, vt, pmax, vmax, pplat, va, peco2;
	int k;
	(void)time;                                 /* the model keeps its own scenario time */

	if (cur_sce >= 0 && !manual) {             /* automatic chapter progression */
		Scenario *s = &scen[cur_sce];
		if (cur_ch + 1 < s->nch && s->ch[cur_ch].dur > 0 && scen_time - ch_start >= s->ch[cur_ch].dur)
			apply_chapter(cur_ch + 1);
	}
	C = comp(); R = res(); rc = R * C / 1000; w = ibw();
	spont = getASpontRateIfPatientIsSpont();
	tot = rate > spont ? rate : spont;
	ie = i_to_e > 0 ? i_to_e : 0.5f;
	ti = tot >= 0.01f ? 60 / tot * ie / (1 + ie) : 1;
	ratio = pv("ppl_ratio", 0.3f);
	vco2 = pv("vco2", 200);
	for (k = 0; k < NAUTO; k++) {
		if (out_autoSet) out_autoSet[k] = pending[k];
		pending[k] = -1;
	}

	if (vt_mlkg > 0) {                          /* volume control: constant flow over Ti */
		vt = vt_mlkg * w;
		vmax = vt / ti;
		pmax = peep + vt / C + R * vmax / 1000;
	} else {                                    /* pressure control */
		if (pinsp < 0) pinsp = 0;
		vt = pinsp * C * (1 - expf(-ti / rc));
		vmax = pinsp / R * 1000;
		pmax = peep + pinsp;
	}
	pplat = peep + vt / C;
	/* alveolar ventilation (L/min) and the alveolar ventilation equation for etCO2 */
	va = (vt - pv("deadspace", 2.2f) * w) * tot / 1000;
	peco2 = va > 0 ? 0.863f * vco2 / va : 120;
	if (peco2 < 10) peco2 = 10;
	if (peco2 > 120) peco2 = 120;

	if (out) {
		memset(out, 0, NMODEL * sizeof(float));
		out[O_VT] = vt;
		out[O_PMAX] = pmax;
		out[O_C] = out[O_C_LIN] = C;
		out[O_R] = out[O_R_INSP] = R;
		out[O_RC_EXP] = rc;
		out[O_TOTCYCL] = tot;
		out[O_FIO2] = fio2;
		out[O_PECO2] = peco2;
		out[O_MVSP] = pv("mvsp", 100);
		out[O_HEIGHT] = pv("height", 175);
		out[O_GENDER] = pv("gender", 0);
		out[O_P_EXP] = peep;
		out[O_P_PLAT] = out[O_RM_DPMAX] = pplat;
		out[O_P_TP_I] = pplat * (1 - ratio);
		out[O_META_VCO2] = vco2;
		out[O_VCO2] = out[O_VDE_VENT] = va > 0 ? va * peco2 / 0.863f : 0;   /* ml/min eliminated */
		out[O_VMAX_INSP] = out[O_VMAX_NONLIN] = vmax;                        /* ml/s */
		out[O_VMAX_EXP] = vt / rc;                                           /* ml/s, magnitude */
		out[O_CS_RC] = out[O_RS_RC] = 1;
	}
	p_base = peep;
	last_pmax = pmax;
	last_peco2 = peco2;
	return vt;
}

/* ---------------------------------------------------------------- RC compartment */

EXPORT void setRCsampleTime(float t) { if (t > 0) dt = t; }

/* One compartment; *out_volume is the volume above the baseline (ml) and is read as the state,
   so a caller that zeroes it restarts from empty. data = pressure (cmH2O) or, for VCV, flow (ml/s). */
EXPORT short callRCmodel(float *time, float *data, int N, short state, short maneuver,
                         float *out_flow, float *out_volume, float *out_p_eso, float *out_p_aw, float *out_p_tp)
{
	float C = comp(), R = res(), rc = R * C / 1000, ratio = pv("ppl_ratio", 0.3f);
	float v, f = 0, paw = 0, palv;
	int i;
	(void)time;                                 /* the caller advances its own clock */
	if (N < 1 || !data || !out_flow || !out_volume || !out_p_eso || !out_p_aw || !out_p_tp) return 0;
	v = *out_volume > 0 ? *out_volume : 0;
	for (i = 0; i < N; i++) {
		float d = data[i];
		if (maneuver == 3 || maneuver == 4) {   /* holds: no flow, airway = alveolar pressure */
			f = 0;
			paw = p_base + v / C;
		} else if (maneuver == 1) {             /* VCV: the flow is given */
			f = d;
			v += f * dt;
			if (v < 0) v = 0;
			paw = p_base + v / C + R * f / 1000;
		} else {                                /* CPAP, PCV, PV maneuver: the pressure is given */
			float target, nv;
			if (state != 1) p_base = d;         /* expiration: the baseline is the PEEP */
			target = (d - p_base) * C;
			nv = target + (v - target) * expf(-dt / rc);
			if (nv < 0) nv = 0;
			f = (nv - v) / dt;
			v = nv;
			paw = d;
		}
		scen_time += dt;
	}
	palv = p_base + v / C;
	*out_flow = f;
	*out_volume = v;
	*out_p_aw = paw;
	*out_p_eso = ratio * palv;
	*out_p_tp = paw - *out_p_eso;
	return 1;
}

/* ---------------------------------------------------------------- IASV */

static float asv_rate(float w) { return w < 15 ? 25 : w < 30 ? 20 : 15; }

/* Inspiratory pressure that gives vt (ml) at this rate and I:E with the patient's R and C. */
static float pinsp_for(float vt, float rate, float ie)
{
	float C = comp(), rc = res() * C / 1000, ti = 60 / rate * ie / (1 + ie);
	return vt / (C * (1 - expf(-ti / rc)));
}

EXPORT void getStandardASVParam(float *out_pmv, float *out_pinsp, float *out_rr, float *out_ie)
{
	float w = ibw(), rr = asv_rate(w), p = pinsp_for(100.0f * w / rr, rr, 0.5f);  /* 0.1 L/kg/min */
	mv_offset = 0;
	*out_pmv = 100;
	*out_rr = rr;
	*out_ie = 0.5f;
	*out_pinsp = p < 5 ? 5 : p > 45 ? 45 : p;
}

EXPORT float *callIASV(float p_mv, float p_max, float peep, float fio2, float time,
                       float time_until_in_sbt_range, short iasv_mv_en, short iasv_peep_en,
                       short iasv_o2_en, float co2_shift, float o2_shift, float *out_IASV)
{
	float w = ibw(), rr = asv_rate(w), scale = p_mv, vt, p, lim = p_max - peep;
	int limited = 0, k;
	(void)fio2; (void)time; (void)time_until_in_sbt_range;
	(void)iasv_peep_en; (void)iasv_o2_en; (void)o2_shift;
	if (iasv_mv_en) {                           /* etCO2 against the row for the last Ppeak */
		for (k = 0; k < ROWS(co2t) - 1 && last_pmax > co2t[k][0]; k++) ;
		if (last_peco2 > co2t[k][1] + co2_shift) mv_offset += 5;
		else if (last_peco2 < co2t[k][2] + co2_shift) mv_offset -= 5;
		if (p_mv + mv_offset > 350) mv_offset = 350 - p_mv;
		if (p_mv + mv_offset < 25) mv_offset = 25 - p_mv;
		scale = p_mv + mv_offset;
	}
	vt = 100.0f * w * scale / 100 / rr;        /* ml: 0.1 L/kg/min * scale% / rate */
	p = pinsp_for(vt, rr, 0.5f);
	if (p < 5) p = 5;
	if (p > lim) { p = lim > 0 ? lim : 0; limited = 1; }
	if (out_IASV) {
		out_IASV[I_RATE] = rr;
		out_IASV[I_I_TO_E] = 0.5f;
		out_IASV[I_V_T] = p;                    /* the controller's Pinsp, as the wrapper reads it */
		out_IASV[I_VOLSET] = vt;
		out_IASV[I_PLIMIT] = (float)limited;
		out_IASV[I_MVISCALE] = scale;
		out_IASV[I_PINSP_LIMIT] = p_max;
	}
	return out_IASV;
}

EXPORT short isPEEPAutoAllowed(short ards, short copd, short braininj)
{
	(void)ards;
	return (braininj || copd) ? 0 : 1;
}

EXPORT short itt_CO2threasholds(int ix, float co2Shift, float *ppeak, float *high, float *low)
{
	if (ix < 0 || ix >= ROWS(co2t)) return 0;
	*ppeak = co2t[ix][0];
	*high = co2t[ix][1] + co2Shift;
	*low = co2t[ix][2] + co2Shift;
	return ROWS(co2t);
}

EXPORT short itt_O2threasholds(int ix, float o2shift, float *peep, float *high, float *low, float *veryLow)
{
	if (ix < 0 || ix >= ROWS(o2t)) return 0;
	*peep = o2t[ix][0];
	*high = o2t[ix][1] + o2shift;
	*low = o2t[ix][2] + o2shift;
	*veryLow = o2t[ix][3] + o2shift;
	return ROWS(o2t);
}

EXPORT short itt_PEFIOS_inc(int ix, float *peep, float *fio2)
{
	if (ix < 0 || ix >= ROWS(pf_inc)) return 0;
	*peep = pf_inc[ix][0];
	*fio2 = pf_inc[ix][1];
	return ROWS(pf_inc);
}

EXPORT short itt_PEFIOS_dec(int ix, float *peep, float *fio2)
{
	if (ix < 0 || ix >= ROWS(pf_dec)) return 0;
	*peep = pf_dec[ix][0];
	*fio2 = pf_dec[ix][1];
	return ROWS(pf_dec);
}
