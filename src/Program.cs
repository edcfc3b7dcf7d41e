/*
 * Walks a folder tree breadth first from a base folder and hands each page_*.txt file to Corpus,
 * which saves the file's token counts. Main fills a shared queue with the base folder's subfolders
 * and calls analyze until the queue is empty. Each analyze call takes one folder, runs loadrec on
 * its pages, then queues its subfolders that are not already waiting. Both methods skip a folder
 * whose path below the Top separator has more than leveldeep parts. In analyze, queue reads and
 * writes made under a lock use the queue itself as the lock object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using AnswerCloudKnownObjects.Bayesian;

namespace CatgoryCorpusBuilder
{
    class Program
    {
        static string basedir = @"C:\Users\OBTELOR\Documents\Visual Studio 2010\Projects\ConsoleApplication1\ConsoleApplication1\bin\Debug\Top";
        static int leveldeep = 4;
        /// <summary>
        /// Top wrapped in separators, such as \Top\ on Windows; the part of a path after it is the
        /// folder's place relative to the tree root.
        /// </summary>
        static string top = Path.DirectorySeparatorChar + "Top" + Path.DirectorySeparatorChar;
        static Queue<string> q = new Queue<string>(100000);
        static Dictionary<string, Corpus> Corpuses = new Dictionary<string, Corpus>();
        /// <summary>
        /// Gets the current thread's name at the end of every analyze call.
        /// </summary>
        static List<string> donethreads = new List<string>();
        static void Main(string[] args)
        {
            // The first argument, if given, replaces the default base folder.
            if (args.Length > 0) basedir = args[0];
            var works = Directory.GetDirectories(basedir);
            foreach (var w in works)
                q.Enqueue(w);
            // Each analyze call can add subfolders, so the loop runs until every folder within the
            // depth limit has been taken.
            while (q.Count > 0)
            {
                analyze();
            }
        }
        /// <summary>
        /// Time of the last throttled progress line in loadrec; it is shared by all calls.
        /// </summary>
        private static DateTime lout = DateTime.Now;

        private static void loadrec(Corpus crp, string cat, string dir, bool exclude)
        {
            var dirp = (dir.Contains(top) == false ? dir : dir.Split(new string[] { top }, StringSplitOptions.None)[1]);
            string catp = cat.Contains(top) == false ? cat : cat.Split(new string[] { top }, StringSplitOptions.None)[1];
            if (dirp.Split(new char[] { Path.DirectorySeparatorChar }).Length > leveldeep && dirp.Contains(":") == false)
                return;
            // Prints at most one progress line per five seconds, however many folders are visited.
            if (DateTime.Now.Subtract(lout).TotalSeconds > 5)
            {
                lout = DateTime.Now;
                Console.WriteLine(Thread.CurrentThread.Name + ": [" + catp + "] " + dirp + " " + exclude);
            }

            // Files named like page_1_Processed.txt also match this pattern, so the loop below
            // skips them by suffix.
            var pages = Directory.GetFiles(dir, "page_*.txt");
            List<string> done = new List<string>();
            foreach (var p in pages)
            {
                if (done.Contains(p) || p.EndsWith("_Processed.txt"))
                    continue;
                // A failure on one page is logged, and the loop goes on to the next page.
                try
                {
                    Console.WriteLine(Thread.CurrentThread.Name + ": [" + catp + "] " + p);
                    Corpus C = new Corpus(p);
                    C.SaveTokenCountsToDB(p);
                }
                catch (Exception ee)
                {
                    Console.WriteLine(Thread.CurrentThread.Name + "! ERR " + p + ee.Message + "\n" + ee.StackTrace);
                }
            }
        }

        private static void analyze()
        {
            try
            {

                string dir = "";
                lock (q)
                {
                    try
                    {
                        // Dequeue throws on an empty queue; the catch leaves dir empty, so the
                        // call returns at once.
                        dir = q.Dequeue();
                    }
                    catch (Exception) { }
                }
                if (dir == "")
                    return;
                string dirp = (dir.Contains(top) == false ? dir : dir.Split(new string[] { top }, StringSplitOptions.None)[1]);
                // The part after \Top\ is split on path separators, and more than leveldeep parts
                // means too deep, so the folder is skipped without queuing its children. For
                // example, Arts\Music\Rock\Bands\X has 5 parts, which is more than 4. A remaining
                // colon means \Top\ was absent and the path is still absolute, so the depth limit
                // does not apply.
                if (dirp.Split(new char[] { Path.DirectorySeparatorChar }).Length > leveldeep && dirp.Contains(":") == false)
                    return;
                Console.WriteLine(dir.Split(new string[] { top }, StringSplitOptions.None)[1] + " " + File.Exists(Path.Combine(dir, "corpus.txt")));
                Console.WriteLine("=========================================================");

                var F = new Filter();
                var Crp = new Corpus();
                Console.WriteLine("Loading hits");
                try
                {
                    loadrec(Crp, dir, dir, false);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    Console.Write(ex.StackTrace);
                }
                Console.WriteLine("saving: " + dir);

                // Children are queued only after their parent's pages are processed, so folders
                // are handled level by level.
                foreach (var subdir in Directory.GetDirectories(dir))
                {
                    // The unlocked check avoids taking the lock for folders already queued, and
                    // the check is repeated under the lock so that two callers cannot both add the
                    // same folder.
                    if (q.Contains(subdir) == false)
                    {
                        lock (q)
                        {
                            try
                            {
                                if (q.Contains(subdir) == false)
                                {
                                    q.Enqueue(subdir);
                                }
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex.Message);
                                Console.Write(ex.StackTrace);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.Write(ex.StackTrace);
                // Blocks until Enter is pressed, so the error stays on screen before the call
                // ends.
                Console.ReadLine();
            }
            finally
            {
                // The finally block also runs after the early returns above, so a thread name is
                // recorded on every call, including calls that found no folder.
                try
                {
                    var ct = Thread.CurrentThread.Name;
                    Console.WriteLine("Closing Thread :" + ct + " !!!");
                    donethreads.Add(ct);
                    Console.WriteLine("Closed Thread :" + ct + " !!!");
                }
                catch (Exception) { }
            }
        }
    }
}
