/*
 * Splits a text file into lower-cased runs of letters and decimal digits, counts each token, and
 * writes one page's counts to a TokenCounts table in a SQLite file named corpus.db in the current
 * working directory. Each save first deletes that page's earlier rows, so saving again replaces
 * the counts rather than adding to them.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace AnswerCloudKnownObjects.Bayesian
{
    public class Corpus
    {
        private Dictionary<string, int> tokenCounts = new Dictionary<string, int>();

        public Corpus()
        {
        }

        public Corpus(string path)
        {
            // Any other character ends a token, so "it's" yields "it" and "s", and "42-b" yields
            // "42" and "b".
            foreach (Match m in Regex.Matches(File.ReadAllText(path), @"[\p{L}\p{Nd}]+"))
            {
                var token = m.Value.ToLowerInvariant();
                // A missing token reads as 0, so its first occurrence stores 1 and "Jazz jazz"
                // ends at 2.
                tokenCounts[token] = tokenCounts.GetValueOrDefault(token) + 1;
            }
        }

        public void SaveTokenCountsToDB(string page)
        {
            using (var con = new SqliteConnection("Data Source=corpus.db"))
            {
                con.Open();
                var tx = con.BeginTransaction();
                var cmd = con.CreateCommand();
                cmd.CommandText = "CREATE TABLE IF NOT EXISTS TokenCounts (Page TEXT, Token TEXT, Count INTEGER);"
                    + "DELETE FROM TokenCounts WHERE Page = $page";
                // The $page parameter stays on the command after CommandText changes, so each
                // insert below reuses it.
                cmd.Parameters.AddWithValue("$page", page);
                cmd.ExecuteNonQuery();
                cmd.CommandText = "INSERT INTO TokenCounts (Page, Token, Count) VALUES ($page, $token, $count)";
                var token = cmd.Parameters.Add("$token", SqliteType.Text);
                var count = cmd.Parameters.Add("$count", SqliteType.Integer);
                foreach (var tc in tokenCounts)
                {
                    token.Value = tc.Key;
                    count.Value = tc.Value;
                    cmd.ExecuteNonQuery();
                }
                // Rows become permanent only at this commit, together with the delete above.
                tx.Commit();
            }
        }
    }

    public class Filter
    {
    }
}
