using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine stand-in and the native model hold process-wide state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Builds scenes as the engine loads them: each test starts from an empty engine.
/// </summary>
public abstract class TestScene
{
    protected TestScene()
    {
        EngineHost.Reset();
        EventSystemExtension.StartInspHold.RemoveAllListeners();
        EventSystemExtension.StartExpHold.RemoveAllListeners();
        EventSystemExtension.EndInspHold.RemoveAllListeners();
        EventSystemExtension.EndExpHold.RemoveAllListeners();
        EventSystemExtension.EndedEditingHotControl.RemoveAllListeners();
        GlobalVariables.activeControl = GlobalVariables.hotParamControl = GlobalVariables.clickedParamControl = null;
        GlobalVariables.HotParamIsDirty = false;
        PlayerPrefs.DeleteAll();
    }

    /// <summary>An inactive object, as the engine creates it before its components are set.</summary>
    protected static GameObject Inactive(string name, GameObject parent = null)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        if (parent != null) go.transform.SetParent(parent.transform, false);
        return go;
    }

    /// <summary>An active object with one component, for references a scene holds.</summary>
    protected static T Make<T>(string name, GameObject parent = null) where T : Component
    {
        GameObject go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent.transform, false);
        return go.AddComponent<T>();
    }

    protected static List<TextAsset> ShippedScenarios()
    {
        return Directory.GetFiles(Path.Combine(System.AppContext.BaseDirectory, "Scenarios"), "*.txt").OrderBy(f => f)
            .Select(f => new TextAsset(File.ReadAllText(f)) { name = Path.GetFileNameWithoutExtension(f) }).ToList();
    }

    /// <summary>A running VentilatorLogic with the shipped scenarios.</summary>
    protected static VentilatorLogic Ventilator(RunMode mode = RunMode.Running)
    {
        GameObject go = Inactive("VentilatorLogic");
        VentilatorLogic logic = go.AddComponent<VentilatorLogic>();
        EngineHost.SetField(logic, "scenarios", ShippedScenarios());
        go.SetActive(true);
        logic.RunModeActive = mode;
        return logic;
    }
}
