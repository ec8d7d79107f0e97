using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class UiHelperTests : TestScene
{
    [Fact]
    public void IconEnumeratorShowsTheSpriteOfTheIndex()
    {
        GameObject go = Inactive("Icon");
        Image image = go.AddComponent<Image>();
        IconEnumerator icons = go.AddComponent<IconEnumerator>();
        Sprite[] sprites = { new Sprite(), new Sprite(), new Sprite() };
        icons.mySprites = sprites;
        go.SetActive(true);
        EngineHost.RunFrame(0.02f);

        icons.ConvertEnumToValue(2);

        Assert.Same(sprites[2], image.sprite);
    }
}
