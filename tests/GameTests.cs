using System;
using System.IO;
using System.Windows.Forms;
using Ixderen.WordTank;
using Xunit;

// The tests share the output folder's save file, so they must not run at the same time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    private static readonly string BasePath = AppDomain.CurrentDomain.BaseDirectory;

    public GameTests()
    {
        ProgressStore.Save(BasePath, new PlayerProgress());
    }

    private static string RunProgram(string flag, string resultFile)
    {
        typeof(GameForm).Assembly.EntryPoint.Invoke(null, new object[] { new[] { flag } });
        return File.ReadAllText(Path.Combine(BasePath, resultFile));
    }

    [Fact]
    public void SelfTestPassesOnTheGeneratedWordBank()
    {
        var json = RunProgram("--self-test", "self-test-result.json");
        Assert.Contains("\"passed\":true,\"word_count\":1000", json);
    }

    [Fact]
    public void InteractionSelfTestPasses()
    {
        var json = RunProgram("--interaction-self-test", "interaction-test-result.json");
        Assert.Contains("\"passed\":true", json);
    }

    [Fact]
    public void LoaderRejectsMissingAndIncompleteBanks()
    {
        var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Assert.Throws<FileNotFoundException>(() => WordBankLoader.Load(folder));
        Directory.CreateDirectory(Path.Combine(folder, "data"));
        File.WriteAllText(Path.Combine(folder, "data", "gaokao_core_1000.json"), "{\"words\":[]}");
        Assert.Throws<InvalidDataException>(() => WordBankLoader.Load(folder));
    }

    [Fact]
    public void RightHitsPlayARoundToItsEnd()
    {
        using (var form = new GameForm())
        {
            form.HandleKey(Keys.Enter);
            while (form.Mode == ScreenMode.Playing)
            {
                form.Hit(form.Targets.Find(target => target.IsCorrect));
            }
            Assert.Equal(ScreenMode.RoundComplete, form.Mode);
            Assert.Equal(10 * (1 + 2 + 3 + 4 + 5 + 6 + 7 + 8 + 9 + 10), form.Score);
            var saved = ProgressStore.Load(BasePath);
            Assert.Equal(10, saved.total_correct);
            Assert.Equal(form.Score, saved.total_score);
        }
    }

    [Fact]
    public void ThreeWrongHitsEndTheRound()
    {
        using (var form = new GameForm())
        {
            form.StartGameplayPreview();
            Assert.Equal(ScreenMode.Playing, form.Mode);
            foreach (var target in form.Targets.FindAll(box => !box.IsCorrect))
            {
                form.Hit(target);
            }
            Assert.Equal(0, form.Lives);
            Assert.Equal(ScreenMode.RoundComplete, form.Mode);
            Assert.Equal(3, form.Progress.words[form.Current.word].wrong);
        }
    }

    [Fact]
    public void MenuKeysOpenHelpToggleSpeechAndStartPlay()
    {
        using (var form = new GameForm())
        {
            form.HandleKey(Keys.H);
            Assert.Equal(ScreenMode.Help, form.Mode);
            form.HandleKey(Keys.Escape);
            Assert.Equal(ScreenMode.Menu, form.Mode);
            form.HandleKey(Keys.S);
            Assert.False(ProgressStore.Load(BasePath).speech_enabled);
            form.HandleKey(Keys.Enter);
            Assert.Equal(ScreenMode.Playing, form.Mode);
        }
    }

    [Fact]
    public void ProgressStoreKeepsTotalsAndStartsFreshOnBadSaves()
    {
        var savePath = Path.Combine(BasePath, "save", "progress.json");
        ProgressStore.Save(BasePath, new PlayerProgress { total_score = 42 });
        Assert.Equal(42, ProgressStore.Load(BasePath).total_score);
        File.WriteAllText(savePath, "{not json");
        Assert.Equal(0, ProgressStore.Load(BasePath).total_score);
        File.WriteAllText(savePath, "{\"words\":null}");
        Assert.Empty(ProgressStore.Load(BasePath).words);
    }
}
