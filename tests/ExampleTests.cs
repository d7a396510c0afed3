/*
 * Runs the Example program in process through its entry point, as from the command line, and
 * checks its exit code, its console text and the PDF it writes or spools. Run points standard
 * output and error at one shared writer and puts the old writers back in a finally block, so a run
 * that throws does not leave the console redirected for later tests.
 */
using System.Reflection;
using UglyToad.PdfPig.Content;
using Xunit;

namespace LanviLor.Forms2021.Tests
{
    /// <summary>
    /// The start, run through its entry point with the README's arguments.
    /// </summary>
    public class ExampleTests
    {
        private static readonly string Records = Path.Combine(AppContext.BaseDirectory, "records");

        private static (int code, string output) Run(params string[] args)
        {
            var output = new StringWriter();
            TextWriter stdout = Console.Out, stderr = Console.Error;
            Console.SetOut(output);
            Console.SetError(output);
            try
            {
                // Main takes one string array, so args goes in as the single element of the
                // argument array, and the int returned by the top-level program comes back boxed.
                return ((int)Assembly.Load("Example").EntryPoint.Invoke(null, [args]), output.ToString());
            }
            finally
            {
                Console.SetOut(stdout);
                Console.SetError(stderr);
            }
        }

        [Fact]
        public void WritesTheFilledPdfWithTheFlagsParameters()
        {
            string output = Path.Combine(Directory.CreateTempSubdirectory().FullName, "out.pdf");

            var (code, _) = Run("5130_LDA-1099DIV-2021_OUTPUT.pdf", Path.Combine(Records, "1099-DIV.json"), output,
                "--different-recipients", "--pre-printed", "--draft");

            Assert.Equal(0, code);
            List<Page> pages = Pdf.Pages(File.ReadAllBytes(output));
            Assert.Equal(2, pages.Count);
            Assert.Single(Pdf.Find(pages[1], "Casey Moore"));
            Assert.Contains("DRAFT", pages[0].Text);
            // With pre-printed paper the field names must not show up as labels on the page.
            Assert.Empty(Pdf.Find(pages[0], "RecipientName"));
        }

        [Fact]
        public void PrintSpoolsTheJobAndSaysWhere()
        {
            string said = null;
            string job = LayoutTests.PrintJob(() =>
            {
                int code;
                (code, said) = Run("W2_Copy1-2021-FrVwing.pdf", Path.Combine(Records, "W-2.json"), "--print", "--offset", "10,5");
                Assert.Equal(0, code);
            });
            Assert.Contains(job, said);
            Assert.Equal(3, Pdf.Pages(File.ReadAllBytes(job)).Count);
        }

        [Fact]
        public void ReportsAnUnknownLayoutAndTheLayoutsErrors()
        {
            var (code, said) = Run("missing.pdf", Path.Combine(Records, "1096.json"));
            Assert.Equal(1, code);
            Assert.Contains("5100_L1096_2021_OUTPUT.pdf", said);

            // An empty array yields no records, so the layout's "No printable forms found"
            // exception must reach the output through the program's catch.
            string empty = Path.Combine(Directory.CreateTempSubdirectory().FullName, "empty.json");
            File.WriteAllText(empty, "[]");
            (code, said) = Run("5100_L1096_2021_OUTPUT.pdf", empty);
            Assert.Equal(1, code);
            Assert.Contains("No printable forms found", said);
        }
    }
}
