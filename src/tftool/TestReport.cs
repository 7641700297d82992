/*
 * Writes test runs, and the results each run's QueryResults returns, to the console as a small XML
 * document. Callers collect one or more sequences of runs through the constructor or Add, then
 * call PrintXml. PrintXml walks the sequences in the order they were added and writes one test-run
 * element per run and one test-case element per result. EscapeXML makes titles and error messages
 * fit for attribute and element text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Microsoft.TeamFoundation.TestManagement.Client;

namespace tftool
{
    class TestReport
    {
        /// <summary>
        /// Each sequence is kept as given and is enumerated only when PrintXml runs.
        /// </summary>
        private readonly List<IEnumerable> enumerableList = new List<IEnumerable>();

        public TestReport()
        {
        }

        public TestReport(IEnumerable enumerable)
        {
            enumerableList.Add(enumerable);
        }

        public void Add(IEnumerable enumerable)
        {
            enumerableList.Add(enumerable);
        }

        public void PrintXml()
        {
            Console.WriteLine("<test-report>");

            foreach (IEnumerable enumerable in enumerableList)
            {
                // The foreach casts every element to ITestRun, so a sequence holding anything else
                // throws InvalidCastException partway through the output.
                foreach (ITestRun testRun in enumerable)
                {
                    Console.Write("<test-run name=\"");
                    Console.Write(EscapeXML(testRun.Title));
                    Console.WriteLine("\">");

                    foreach (ITestCaseResult testCaseResult in testRun.QueryResults())
                    {
                        Console.Write("<test-case name=\"");
                        Console.Write(EscapeXML(testCaseResult.TestCaseTitle));
                        Console.Write("\" class=\"");
                        // With three or more comma-separated parts, the third is written as it
                        // stands, leading space included, so "A, B, C" gives " C"; otherwise the
                        // whole string is written. Neither form passes through EscapeXML.
                        if (testCaseResult.Implementation.ToString().Split(',').Length >= 3)
                        {
                            Console.Write(testCaseResult.Implementation.ToString().Split(',')[2]);
                        }
                        else
                        {
                            Console.Write(testCaseResult.Implementation.ToString());
                        }

                        Console.Write("\" result=\"");
                        Console.Write(testCaseResult.Outcome.ToString());
                        Console.Write("\" duration=\"");
                        // The cast truncates, so 12.9 ms prints as 12.
                        Console.Write((int)testCaseResult.Duration.TotalMilliseconds);
                        Console.WriteLine("\">");

                        Console.Write("<message>");
                        // A null message yields an empty element, since EscapeXML returns an empty
                        // string for null.
                        Console.Write(EscapeXML(testCaseResult.ErrorMessage));
                        Console.WriteLine("</message>");

                        Console.WriteLine("</test-case>");
                    }
                    Console.WriteLine("</test-run>");
                }
            }
            Console.WriteLine("</test-report>");
        }

        /// <summary>
        /// Printable ASCII other than the apostrophe is copied, and the four markup characters
        /// become named entities. Tab, newline, carriage return, the apostrophe and other
        /// characters allowed in XML become hexadecimal references, so 'é' becomes "&amp;#xe9;" and
        /// the apostrophe becomes "&amp;#x27;". Characters 0x7F to 0x84 and 0x86 to 0x9F skip the
        /// reference branch and reach the last one.
        /// </summary>
        private string EscapeXML(string content)
        {
            StringBuilder b = new StringBuilder();

            if (content != null)
            {
                foreach (char c in content)
                {
                    if (c == '<')
                        b.Append("&lt;");
                    else if (c == '>')
                        b.Append("&gt;");
                    else if (c == '&')
                        b.Append("&amp;");
                    else if (c == '"')
                        b.Append("&quot;");
                    else if ((c >= 0x20 && c < 0x7f && c != '\''))
                        b.Append(c);
                    else if ((c == '\t' || c == '\n' || c == '\r' || // 0x09 \t Tab, 0x0A \n linefeed, 0x0D \r Carriage Return
                            (c >= 0x20 && c <= 0xD7FF) ||           // 0x20-0xD7FF
                            (c >= 0xE000 && c <= 0xFFFD)) &&        // 0xE000-0xfffd
                            (c < 0x7F || c > 0x84) &&
                            (c < 0x86 || c > 0x9f) &&
                            (c < 0xFDD0 || c > 0xFDEF))
                    {
                        b.Append("&");
                        b.Append("#");
                        b.Append("x");
                        // The (short) cast wraps characters at or above 0x8000 to negative values.
                        // Convert.ToString then writes their 16-bit two's-complement form, so
                        // U+E000 becomes "e000".
                        b.Append(Convert.ToString((short)c, 16));
                        b.Append(";");
                    }
                    else if (c >= 0x20)
                    {
                        // Surrogate pairs pass as they are; other control characters, which XML
                        // cannot carry, are left out.
                        b.Append(c);
                    }
                }

            }
            return b.ToString();
        }
    }
}
