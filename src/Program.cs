/*
 * Entry point and data layer for a WinForms word game. Command-line switches choose between a
 * headless word-bank check, a UI-driven interaction check and a normal game window. The two checks
 * write a JSON result file beside the executable and set the process exit code. WordBankLoader and
 * ProgressStore read and write JSON with JavaScriptSerializer. The lower-case property names on
 * the data classes are the JSON keys that get read and written.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Web.Script.Serialization;

namespace Ixderen.WordTank
{
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            // The plain self-test is checked before any WinForms setup, so it runs and exits
            // without creating a window.
            if (Array.Exists(args, value => value.Equals("--self-test", StringComparison.OrdinalIgnoreCase)))
            {
                RunSelfTest();
                return;
            }

            Application.EnableVisualStyles();
            // This has to run before any form is created, so both the interaction test and the
            // game window come after it.
            Application.SetCompatibleTextRenderingDefault(false);
            if (Array.Exists(args, value => value.Equals("--interaction-self-test", StringComparison.OrdinalIgnoreCase)))
            {
                RunInteractionSelfTest();
                return;
            }

            // The preview flag only matters when neither test switch was given, because both test
            // branches return first.
            bool gameplayPreview = Array.Exists(args, value => value.Equals("--gameplay-preview", StringComparison.OrdinalIgnoreCase));
            var form = new GameForm();
            if (gameplayPreview)
            {
                // Hooking Shown starts the preview only once the window is on screen.
                form.Shown += (sender, eventArgs) => form.StartGameplayPreview();
            }
            Application.Run(form);
        }

        private static void RunSelfTest()
        {
            var basePath = AppDomain.CurrentDomain.BaseDirectory;
            var output = Path.Combine(basePath, "self-test-result.json");
            var result = new SelfTestResult();
            try
            {
                var payload = WordBankLoader.Load(basePath);
                // The test passes only if there are exactly 1000 entries and each one has a
                // non-blank word and meaning, the exact, case-sensitive status "dual_verified",
                // and both round flags set. A wrong count normally never reaches this check,
                // because Load throws first and the catch below records the failure.
                result.passed = payload != null
                    && payload.words != null
                    && payload.words.Count == 1000
                    && payload.words.TrueForAll(word =>
                        !String.IsNullOrWhiteSpace(word.word)
                        && !String.IsNullOrWhiteSpace(word.meaning)
                        && word.verification_status == "dual_verified"
                        && word.round_1_passed
                        && word.round_2_passed);
                // When Load throws, this line is skipped and word_count keeps its default of 0.
                result.word_count = payload == null || payload.words == null ? 0 : payload.words.Count;
                result.message = result.passed
                    ? "Word bank, verification flags and game data loaded successfully."
                    : "Word-bank validation failed.";
            }
            catch (Exception ex)
            {
                result.passed = false;
                result.message = ex.ToString();
            }
            // The result is written as UTF-8 without a byte-order mark. Exit code 0 means pass and
            // 1 means fail.
            File.WriteAllText(output, new JavaScriptSerializer().Serialize(result), new UTF8Encoding(false));
            Environment.ExitCode = result.passed ? 0 : 1;
        }

        private static void RunInteractionSelfTest()
        {
            var basePath = AppDomain.CurrentDomain.BaseDirectory;
            var output = Path.Combine(basePath, "interaction-test-result.json");
            InteractionTestResult result;
            try
            {
                // The using block disposes the form even if the test throws. The catch then builds
                // a failing result from the exception text.
                using (var form = new GameForm())
                {
                    result = form.RunInteractionSelfTest();
                }
            }
            catch (Exception ex)
            {
                result = new InteractionTestResult { passed = false, message = ex.ToString() };
            }
            File.WriteAllText(output, new JavaScriptSerializer().Serialize(result), new UTF8Encoding(false));
            Environment.ExitCode = result.passed ? 0 : 1;
        }
    }

    /// <summary>
    /// Matches the top-level object of the word-bank JSON file.
    /// </summary>
    public sealed class WordBankPayload
    {
        public int schema_version { get; set; }
        public string title { get; set; }
        public string selection_method { get; set; }
        public int count { get; set; }
        public List<WordEntry> words { get; set; }
    }

    public sealed class WordEntry
    {
        public int rank { get; set; }
        public string word_id { get; set; }
        public int source_sequence { get; set; }
        public string word { get; set; }
        public string meaning { get; set; }
        public string meaning_full { get; set; }
        public string ipa_us { get; set; }
        public string ipa_uk { get; set; }
        public string priority { get; set; }
        public double zipf_frequency { get; set; }
        public string frequency_band { get; set; }
        public string verification_status { get; set; }
        public bool round_1_passed { get; set; }
        public bool round_2_passed { get; set; }
    }

    public sealed class WordProgress
    {
        public int seen { get; set; }
        public int correct { get; set; }
        public int wrong { get; set; }
        public int best_combo { get; set; }
    }

    /// <summary>
    /// Deserialization sets properties over these constructor defaults, so a save file without
    /// speech_enabled still loads with speech turned on.
    /// </summary>
    public sealed class PlayerProgress
    {
        public PlayerProgress()
        {
            speech_enabled = true;
            // The key comparer is ignore-case, so "Apple" and "apple" share one record.
            words = new Dictionary<String, WordProgress>(StringComparer.OrdinalIgnoreCase);
        }
        public int total_questions { get; set; }
        public int total_correct { get; set; }
        public int best_combo { get; set; }
        public int total_score { get; set; }
        public bool speech_enabled { get; set; }
        public Dictionary<string, WordProgress> words { get; set; }
    }

    public sealed class SelfTestResult
    {
        public bool passed { get; set; }
        public int word_count { get; set; }
        public string message { get; set; }
    }

    public sealed class InteractionTestResult
    {
        public bool passed { get; set; }
        public string tested_word { get; set; }
        public int target_count { get; set; }
        public bool correct_target_matches_meaning { get; set; }
        public bool wrong_hit_recorded { get; set; }
        public bool correct_hit_recorded { get; set; }
        public bool life_penalty_applied { get; set; }
        public bool score_and_combo_advanced { get; set; }
        public string message { get; set; }
    }

    /// <summary>
    /// Bullet, TargetBox and Particle use public mutable fields, so their state can be changed in
    /// place each frame.
    /// </summary>
    internal sealed class Bullet
    {
        public PointF Position;
        public PointF Velocity;
        public float Life;
    }

    internal sealed class TargetBox
    {
        public RectangleF Bounds;
        public string Text;
        public bool IsCorrect;
        public bool Disabled;
        public float Phase;
        public float Drift;
    }

    internal sealed class Particle
    {
        public PointF Position;
        public PointF Velocity;
        public float Life;
        public float Size;
        public Color Color;
    }

    internal static class WordBankLoader
    {
        /// <summary>
        /// Throws FileNotFoundException when data/gaokao_core_1000.json is missing. Throws
        /// InvalidDataException when the file parses to null, has no word list, or has a count
        /// other than 1000. Callers get either a complete payload or an exception.
        /// </summary>
        public static WordBankPayload Load(string basePath)
        {
            var wordBankPath = Path.Combine(basePath, "data", "gaokao_core_1000.json");
            if (!File.Exists(wordBankPath))
            {
                throw new FileNotFoundException("找不到高考 1000 词游戏数据。", wordBankPath);
            }
            var json = File.ReadAllText(wordBankPath, Encoding.UTF8);
            // The length limit is raised so a large word file is not rejected by the serializer's
            // default size cap.
            var serializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
            var payload = serializer.Deserialize<WordBankPayload>(json);
            if (payload == null || payload.words == null || payload.words.Count != 1000)
            {
                throw new InvalidDataException("高考词库数据不完整。");
            }
            return payload;
        }
    }

    internal static class ProgressStore
    {
        /// <summary>
        /// Progress is never lost to an exception here: a missing file and any read or parse
        /// failure both return a fresh PlayerProgress with defaults.
        /// </summary>
        public static PlayerProgress Load(string basePath)
        {
            var savePath = Path.Combine(basePath, "save", "progress.json");
            if (!File.Exists(savePath))
            {
                // A first run has no save file, so the player starts from zeroed totals.
                return new PlayerProgress();
            }
            try
            {
                var json = File.ReadAllText(savePath, Encoding.UTF8);
                var serializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
                // JSON that deserializes to null, such as the literal null, is treated the same as
                // no save.
                var progress = serializer.Deserialize<PlayerProgress>(json) ?? new PlayerProgress();
                if (progress.words == null)
                {
                    progress.words = new Dictionary<string, WordProgress>(StringComparer.OrdinalIgnoreCase);
                }
                // The serializer swaps in a case-sensitive dictionary, so the records are copied back.
                progress.words = new Dictionary<string, WordProgress>(progress.words, StringComparer.OrdinalIgnoreCase);
                // If the saved words contain two keys that differ only in case, for example
                // "Apple" and "apple", the copy above throws. The catch then returns a fresh
                // PlayerProgress.
                return progress;
            }
            catch { return new PlayerProgress(); }
        }

        public static void Save(string basePath, PlayerProgress progress)
        {
            var saveDirectory = Path.Combine(basePath, "save");
            // CreateDirectory does nothing if the folder already exists. Any write failure
            // propagates to the caller, unlike in Load.
            Directory.CreateDirectory(saveDirectory);
            var savePath = Path.Combine(saveDirectory, "progress.json");
            var serializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
            var json = serializer.Serialize(progress);
            // Overwrites the file that Load reads, using UTF-8 without a byte-order mark.
            File.WriteAllText(savePath, json, new UTF8Encoding(false));
        }
    }
}
