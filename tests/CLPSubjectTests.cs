/*
 * Logs into a seeded SYMETRO store, then drives CLPSubjectBrowser to check how subjects are
 * browsed, how the title filter is wildcarded and how deletion behaves. Each test first calls
 * LogIn, which puts the named store in place and asserts that Cache.Login succeeds. Tests that
 * look subjects up by code also call the process-side CLPCache.Populate, so that the entity-side
 * CLPCache lookups can find them. The wildcard test and the read-only test check the entries
 * recorded in Cache.CurrentDatabase.Executed rather than the results that come back.
 */
using System;
using System.IO;
using System.Linq;
using SYMETRO.Entities;
using SYMETRO.Processes;
using Xunit;

namespace Tests
{
    /// <summary>003's subjects browser on a store (tests/data/clp_subjects.xml) through the SYMETRO stand-in.</summary>
    [Collection("symetro")]
    public class CLPSubjectTests
    {
        /// <summary>
        /// The store is put in place before logging in, so the login checks against that store's
        /// users; the assert fails the test at once on wrong credentials.
        /// </summary>
        public static void LogIn(string store, string user, string password)
        {
            TestData.PutStore(store);
            Assert.True(Cache.Login("srv", "school", user, password));
        }

        /// <summary>
        /// Codes are joined in the collection's own order, so the expected strings also check
        /// ordering, e.g. "MA,AR,HI".
        /// </summary>
        private static string Codes(CLPSubjectSummarys subjects) => string.Join(",", subjects.Cast<CLPSubjectSummary>().Select(s => s.Code));

        [Fact]
        public void BrowsesAndDeletesSubjectsOfTheStore()
        {
            LogIn("clp_subjects", "admin", "secret");
            SYMETRO.Processes.CLPCache.Populate();
            var browser = new CLPSubjectBrowser();
            // An empty title with no year or other filter returns every subject, and filtering by
            // the Y7 year narrows the result to one.
            Assert.Equal("MA,AR,HI", Codes(browser.Browse("", null, null)));
            Assert.Equal("MA", Codes(browser.Browse(null, SYMETRO.Entities.CLPCache.FindNCYearByCode("Y7"), null)));
            // The delete must return true and also take the subject out of the cached Subjects
            // list, not just out of the store.
            Assert.True(browser.Delete(SYMETRO.Entities.CLPCache.FindSubjectByCode("HI")));
            Assert.Equal("MA,AR", Codes(SYMETRO.Entities.CLPCache.Subjects));
        }

        [Fact]
        public void EmptyTitleBecomesTheAnyWildcard()
        {
            LogIn("clp_subjects", "admin", "secret");
            new CLPSubjectBrowser().Browse("", null, null);
            new CLPSubjectBrowser().Browse("M*", null, null);
            // Relies on Executed being in call order: the first Browse entry comes from the empty
            // title and the second from "M*", which shows "*" turned into "%".
            var titles = Cache.CurrentDatabase.Executed.Where(c => c.ToString().Contains("Browse")).Select(c => c.ToString()).ToList();
            Assert.Contains("@title=%,", titles[0]);
            Assert.Contains("@title=M%,", titles[1]);
        }

        [Fact]
        public void DeleteInUseReachesTheDelegateAndFails()
        {
            LogIn("clp_subjects", "admin", "secret");
            SYMETRO.Processes.CLPCache.Populate();
            var browser = new CLPSubjectBrowser();
            string seen = null;
            // The delegate receives the exception instead of letting it propagate, and its
            // captured message shows that the failure names the subject.
            browser.SubjectDeleteException = e => seen = e.Message;
            Assert.False(browser.Delete(SYMETRO.Entities.CLPCache.FindSubjectByCode("AR")));
            Assert.Contains("Art", seen);
            Assert.NotNull(SYMETRO.Entities.CLPCache.FindSubjectByCode("AR"));
        }

        [Fact]
        public void DeleteIsRefusedReadOnly()
        {
            LogIn("clp_subjects", "viewer", "look");
            SYMETRO.Processes.CLPCache.Populate();
            var browser = new CLPSubjectBrowser();
            Assert.True(browser.ReadOnly);
            Assert.False(browser.Delete(SYMETRO.Entities.CLPCache.FindSubjectByCode("MA")));
            // A viewer login makes the browser read-only, and no Delete command reaches the
            // database at all.
            Assert.DoesNotContain(Cache.CurrentDatabase.Executed, c => c.ToString().Contains("Delete"));
        }
    }
}
