/*
 * Tests the corpus builder end to end. One test runs the built program on a temporary folder tree
 * and checks which pages got rows. The other calls Corpus directly to check tokenizing and
 * repeated saves. Both read results through Counts from corpus.db in the temporary folder, looked
 * up by the full page path used when saving.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using AnswerCloudKnownObjects.Bayesian;
using Microsoft.Data.Sqlite;
using Xunit;

namespace CatgoryCorpusBuilder.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void SavesCountsOfPagesDownToFourLevelsBelowTop()
        {
            var dir = Directory.CreateTempSubdirectory().FullName;
            var top = Path.Combine(dir, "Top");
            var first = Write(Path.Combine(top, "Arts"), "page_1.txt", "Jazz jazz blues");
            // Arts is one level below Top and Bands is four, so this is the deepest page expected
            // to be saved.
            var fourth = Write(Path.Combine(top, "Arts", "Music", "Rock", "Bands"), "page_2.txt", "Guitar");
            // This page is five levels below Top, and no rows are expected for it.
            var fifth = Write(Path.Combine(top, "Arts", "Music", "Rock", "Bands", "X"), "page_3.txt", "Drums");
            // A name ending in _Processed is expected to be skipped even at a depth that is saved.
            var processed = Write(Path.Combine(top, "Arts"), "page_1_Processed.txt", "Old");
            // The working directory decides where corpus.db is created, and Counts later opens it
            // in the same folder.
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = dir, RedirectStandardInput = true, RedirectStandardOutput = true };
            start.ArgumentList.Add(typeof(Corpus).Assembly.Location);
            start.ArgumentList.Add(top);
            using (var run = Process.Start(start))
            {
                // Closing input and draining output keeps the child from blocking on either stream
                // before it exits.
                run.StandardInput.Close();
                run.StandardOutput.ReadToEnd();
                run.WaitForExit();
                Assert.Equal(0, run.ExitCode);
            }

            Assert.Equal(new Dictionary<string, long> { { "jazz", 2 }, { "blues", 1 } }, Counts(dir, first));
            Assert.Equal(new Dictionary<string, long> { { "guitar", 1 } }, Counts(dir, fourth));
            Assert.Empty(Counts(dir, fifth));
            Assert.Empty(Counts(dir, processed));
        }

        [Fact]
        public void TokensAreLowerCasedRunsOfLettersAndDigitsAndSavingTwiceKeepsSingleCounts()
        {
            var dir = Directory.CreateTempSubdirectory().FullName;
            var page = Write(dir, "page_1.txt", "Hello, HELLO world! it's 42-b");
            // SaveTokenCountsToDB opens corpus.db relative to the current directory, so this
            // places the file in the temporary folder.
            Directory.SetCurrentDirectory(dir);
            new Corpus(page).SaveTokenCountsToDB(page);
            // The second save deletes the first save's rows, so "hello" stays at 2 instead of
            // doubling to 4.
            new Corpus(page).SaveTokenCountsToDB(page);

            var expected = new Dictionary<string, long> { { "hello", 2 }, { "world", 1 }, { "it", 1 }, { "s", 1 }, { "42", 1 }, { "b", 1 } };
            Assert.Equal(expected, Counts(dir, page));
        }

        static string Write(string folder, string name, string text)
        {
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Values are long because SQLite integers are read as 64-bit, and the expected
        /// dictionaries use the same type.
        /// </summary>
        static Dictionary<string, long> Counts(string dir, string page)
        {
            var counts = new Dictionary<string, long>();
            using (var con = new SqliteConnection("Data Source=" + Path.Combine(dir, "corpus.db")))
            {
                con.Open();
                var cmd = con.CreateCommand();
                cmd.CommandText = "SELECT Token, Count FROM TokenCounts WHERE Page = $page";
                cmd.Parameters.AddWithValue("$page", page);
                using (var r = cmd.ExecuteReader())
                {
                    while (r.Read())
                        counts.Add(r.GetString(0), r.GetInt64(1));
                }
            }
            return counts;
        }
    }
}
