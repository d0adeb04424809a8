using System;
using System.IO;
using System.Linq;
using Xunit;
using Loc = AltaBex.Localization.Localization;

namespace CommonClasses.Tests;

/// <summary>
/// The client's Localization (compiled in from AltaBex) over a languages folder written here.
/// </summary>
public class LocalizationTests
{
    static Loc Make()
    {
        var d = Directory.CreateTempSubdirectory("langs").FullName;
        File.WriteAllText(Path.Combine(d, "Localization.uk-UA.json"), "{\"Save\": \"Зберегти\"}");
        File.WriteAllText(Path.Combine(d, "Localization.en-US.json"), "{\"Save\": \"Save it\"}");
        File.WriteAllText(Path.Combine(d, "notes.txt"), "");
        return new Loc(d);
    }

    [Fact]
    public void LanguagesFound() => Assert.Equal(new object[] { "en-US", "uk-UA" }, Make().getLanguages().ToArray().OrderBy(x => x));

    [Fact]
    public void KeyRead() => Assert.Equal("Зберегти", Make()["Save", "Save"].Value);

    // The window tells the "no terminal found" result by this key, which it reads with no fallback.
    [Fact]
    public void ShippedFileHoldsTheNoTerminalText()
    {
        var text = new Loc(Path.Combine(AppContext.BaseDirectory, "localization"))["msgSearchNotResultIP"];
        Assert.False(text.ResourceNotFound);
        Assert.NotEqual(text.Name, text.Value);
    }

    [Fact]
    public void MissingKeyFallsBackToGivenText()
    {
        var loc = Make();
        Assert.Equal("Terminal settings", loc["FormDeviceParams", "Terminal settings"].Value);
        Assert.True(loc["FormDeviceParams"].ResourceNotFound);
    }

    [Fact]
    public void SetLangRefusesUnknownLanguage()
    {
        var loc = Make();
        Assert.False(loc.setLang("de-DE"));
        Assert.Equal("Зберегти", loc["Save"].Value);
        Assert.True(loc.setLang("en-US"));
        Assert.Equal("Save it", loc["Save"].Value);
    }
}
