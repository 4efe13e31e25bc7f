/*
 * Checks how Sesam journal (.jnl) text converts into .js job scripts through ConvertRunner, and
 * tests the behavior registry and the journal parser directly. Convert picks the mode by its
 * settings: none for import, or translate mode with execution commands on or off; Lines builds the
 * expected CRLF-terminated script. Journal is one sample with job creation, file copies, SET
 * values and program runs, and the tests compare its scripts in each mode. Nested-journal tests
 * write files into a fresh temp folder passed as the root and delete it afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GALDALOR.Sesam.Manager.ScriptConverter.Core;
using GALDALOR.Sesam.Manager.ScriptConverter.Core.Exception;
using Xunit;

namespace GALDALOR.Sesam.Manager.Tests.ScriptConverter
{
    // ConvertRunner's converter list is static, and the model's ScriptConvertService loads it too: run with the model's tests.
    [Collection("Model")]
    public class JnlConversionTests
    {
        /// <summary>
        /// In the expected scripts the quoted 'My-Job' becomes MyJob, DAT-STA sets DatabaseStatus
        /// like DATABASE-STATUS, the % line and EXIT produce no line, and OutputFilePrefix is set
        /// only on the Sestra activity.
        /// </summary>
        private const string Journal =
            "% Jacket analysis\r\n" +
            "PROJECT CREATE 'My-Job' 'Jacket analysis'\r\n" +
            "PROJECT CLOSE\r\n" +
            "PROJECT OPEN MyJob\r\n" +
            "FILE COPY T1.FEM .\r\n" +
            "SET DATABASE-STATUS NEW\r\n" +
            "SET RESULT-PREFIX R\r\n" +
            "RUN PREFRAME model.jnl\r\n" +
            "SET DAT-STA OLD\r\n" +
            "SET RESULT-PREFIX R\r\n" +
            "RUN SESTRA sestra.inp\r\n" +
            "FILE COPY R1.SIN results\r\n" +
            "PROJECT CLOSE\r\n" +
            "EXIT\r\n";

        /// <summary>
        /// Runs once, before this class's first test, so every test sees the loaded converter list.
        /// </summary>
        static JnlConversionTests()
        {
            // as ScriptConvertService's static constructor does
            ConvertRunner.Load(typeof(ConvertRunner).Assembly, null);
        }

        // ScriptConvertService.Convert: ImportJnl passes no settings, Translate JNL passes these
        private static string Convert(string jnl, bool? includeExecution = null, string root = null)
        {
            // A null includeExecution gives null settings (import mode); any value gives translate
            // mode with IncludeExecutionCommand set to it.
            var settings = includeExecution == null ? null : new Dictionary<string, object>
            {
                { "IsTranslateMode", true }, { "IncludeExecutionCommand", includeExecution.Value }
            };
            // Only a separator directly after _repository is rewritten, so on a system whose
            // separator is "/" the produced paths match the backslash form of the expected text.
            return ConvertRunner.ConvertToString(jnl, ".jnl", ".js", null, settings, root).Replace("_repository" + Path.DirectorySeparatorChar, "_repository\\"); // the expected scripts are written in the Windows form
        }

        private static string Lines(params string[] lines)
        {
            // Joins with CRLF and adds a final CRLF, so the converted script must also end right
            // after the last expected line.
            return string.Join("\r\n", lines) + "\r\n";
        }

        [Fact]
        public void SecondLanguageMayDefineAVerbWithTheSameReference()
        {
            // Both registrations share this parameter map, whose only entry for the verb is null.
            var extraParameters = new Dictionary<string, ParameterCollection> { { "ReferenceTest", null } };
            try
            {
                BehaviorManager.Register(new Language { LanguageName = "First" }, new Dictionary<string, string> { { "ReferenceTest", "FIRST #dep::Comment::{}#" } }, extraParameters);
                BehaviorManager.Register(new Language { LanguageName = "Second" }, new Dictionary<string, string> { { "ReferenceTest", "SECOND #dep::Comment::{}#" } }, extraParameters);

                var behavior = BehaviorManager.GetBehavior("ReferenceTest");
                // Registering the same verb in a second language is expected to leave one behavior
                // with two outputs, and the #dep::Comment::{}# part becomes a reference named dep
                // of type Comment.
                Assert.Equal(2, behavior.Output.Count);
                Assert.Equal("Comment", behavior.References["dep"].BehaviorTypes[0]);
            }
            finally
            {
                // BehaviorDictionary is static, so the verb is removed even when an assertion
                // fails, keeping it out of later conversions.
                BehaviorManager.BehaviorDictionary.Remove(BehaviorManager.GetBehavior("ReferenceTest"));
            }
        }

        [Fact]
        public void TranslateJnl_BuildsTheJobScript()
        {
            // With execution on, every CLOSE, Copy and Run stays; FILE COPY to "." targets
            // _repository itself, while a named target becomes a folder under _repository.
            Assert.Equal(Lines(
                "CreateJob(\"MyJob\");",
                "this.Description = @\"Jacket analysis\";",
                "CloseJob();",
                "OpenJob(\"MyJob\");",
                "Copy(@\"_repository\\T1.FEM\", @\"_repository\");",
                "PreframeActivity1 = new PreframeActivity();",
                "this.Activities.Add(PreframeActivity1);",
                "PreframeActivity1.CmdInputFile = @\"_repository\\model.jnl\";",
                "PreframeActivity1.DatabaseStatus = DatabaseStatus.New;",
                "PreframeActivity1.Run();",
                "SestraActivity1 = new SestraActivity();",
                "this.Activities.Add(SestraActivity1);",
                "SestraActivity1.CmdInputFile = @\"_repository\\sestra.inp\";",
                "SestraActivity1.DatabaseStatus = DatabaseStatus.Old;",
                "SestraActivity1.OutputFilePrefix = @\"R\";",
                "SestraActivity1.Run();",
                "Copy(@\"_repository\\R1.SIN\", @\"_repository\\results\");",
                "CloseJob();"), Convert(Journal, true));
        }

        [Fact]
        public void ImportJnl_LeavesOutFileCommandsProjectCloseAndRuns()
        {
            Assert.Equal(Lines(
                "CreateJob(\"MyJob\");",
                "this.Description = @\"Jacket analysis\";",
                "OpenJob(\"MyJob\");",
                "PreframeActivity1 = new PreframeActivity();",
                "this.Activities.Add(PreframeActivity1);",
                "PreframeActivity1.CmdInputFile = @\"_repository\\model.jnl\";",
                "PreframeActivity1.DatabaseStatus = DatabaseStatus.New;",
                "SestraActivity1 = new SestraActivity();",
                "this.Activities.Add(SestraActivity1);",
                "SestraActivity1.CmdInputFile = @\"_repository\\sestra.inp\";",
                "SestraActivity1.DatabaseStatus = DatabaseStatus.Old;",
                "SestraActivity1.OutputFilePrefix = @\"R\";"), Convert(Journal));
        }

        [Fact]
        public void TranslateWithoutExecution_CommentsOutRunsAndLaterFileCommands()
        {
            var script = Convert(Journal, false);

            // The Copy before the first RUN stays as code, while the Run calls and the Copy after
            // them are written behind the //- prefix.
            Assert.Contains("\r\nCopy(@\"_repository\\T1.FEM\", @\"_repository\");\r\n", script);
            Assert.Contains("\r\n//-PreframeActivity1.Run();\r\n", script);
            Assert.Contains("\r\n//-Copy(@\"_repository\\R1.SIN\", @\"_repository\\results\");\r\n", script);
        }

        [Fact]
        public void PileSoilRuns_GoIntoOneSequence()
        {
            // Consecutive PILE-SOIL runs become children of one CompositeActivity, and the
            // following SESTRA run goes back to the job's top-level Activities; the input uses
            // bare LF line ends while the output uses CRLF.
            Assert.Equal(Lines(
                "Sequence1 = new CompositeActivity();",
                "this.Activities.Add(Sequence1);",
                "GensodActivity1 = new GensodActivity();",
                "Sequence1.Activities.Add(GensodActivity1);",
                "GensodActivity1.CmdInputFile = @\"_repository\\soil.inp\";",
                "SpliceActivity1 = new SpliceActivity();",
                "Sequence1.Activities.Add(SpliceActivity1);",
                "SpliceActivity1.CmdInputFile = @\"_repository\\pile.inp\";",
                "SestraActivity1 = new SestraActivity();",
                "this.Activities.Add(SestraActivity1);",
                "SestraActivity1.CmdInputFile = @\"_repository\\s.inp\";"),
                Convert("RUN PILE-SOIL GENSOD soil.inp\nRUN PILE-SOIL SPLICE pile.inp\nRUN SESTRA s.inp\n"));
        }

        [Fact]
        public void NestedJournal_IsInlined()
        {
            // A GUID-named temp folder keeps runs apart; it is passed to Convert as the root where
            // @ includes are found.
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                File.WriteAllText(Path.Combine(folder, "inner.jnl"), "RUN GENIE model.js\n");

                // The @ line is replaced by a three-line comment header naming the file, followed
                // by the statements converted from it.
                Assert.Equal(Lines(
                    "OpenJob(\"MyJob\");",
                    "//",
                    "// Import JNL: inner.jnl",
                    "//",
                    "GeniEActivity1 = new GeniEActivity();",
                    "this.Activities.Add(GeniEActivity1);",
                    "GeniEActivity1.CmdInputFile = @\"_repository\\model.js\";"),
                    Convert("PROJECT OPEN MyJob\n@inner.jnl\n", null, folder));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void NestedJournal_ThatImportsItself_IsWrittenAsInvalidOnceItRecurs()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                // The file includes itself after one RUN, and the expected output stops at the
                // second level: the first inclusion is inlined, the second becomes an Invalid
                // comment giving the reason.
                File.WriteAllText(Path.Combine(folder, "self.jnl"), "RUN GENIE model.js\n@self.jnl\n");

                Assert.Equal(Lines(
                    "//",
                    "// Import JNL: self.jnl",
                    "//",
                    "GeniEActivity1 = new GeniEActivity();",
                    "this.Activities.Add(GeniEActivity1);",
                    "GeniEActivity1.CmdInputFile = @\"_repository\\model.js\";",
                    "//",
                    "// Import JNL: self.jnl",
                    "//",
                    "// Invalid: @self.jnl - The nested file, self.jnl, is already being imported."),
                    Convert("@self.jnl\n", null, folder));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ContinuationLine_OfAStatementThatAlsoStandsEarlier_KeepsTheStatementsInOrder()
        {
            // The bare Jacket line continues the second PROJECT CREATE A, so the description
            // follows the second CreateJob, not the first.
            Assert.Equal(Lines(
                "CreateJob(\"A\");",
                "CloseJob();",
                "CreateJob(\"A\");",
                "this.Description = @\"Jacket\";"),
                Convert("PROJECT CREATE A\nPROJECT CLOSE\nPROJECT CREATE A\nJacket\n", true));
        }

        [Fact]
        public void ContinuedKeyword_IsMatchedAsAnAbbreviation()
        {
            // RUN PILE-SOIL ends the first line and the program name with its file is on the next,
            // yet they convert as one statement inside a sequence.
            Assert.Equal(Lines(
                "Sequence1 = new CompositeActivity();",
                "this.Activities.Add(Sequence1);",
                "GensodActivity1 = new GensodActivity();",
                "Sequence1.Activities.Add(GensodActivity1);",
                "GensodActivity1.CmdInputFile = @\"_repository\\soil.inp\";"),
                Convert("RUN PILE-SOIL\nGENSOD soil.inp\n"));
        }

        [Fact]
        public void StatementWithoutItsRequiredWords_IsWrittenAsInvalid()
        {
            // RUN SESTRA without an input file becomes an Invalid comment holding the words after
            // RUN.
            Assert.Equal(Lines("// Invalid: SESTRA"), Convert("RUN SESTRA\n"));
        }

        [Fact]
        public void UnknownKeyword_RaisesInvalidKeywordException_WhichTheConversionWritesAsInvalid()
        {
            var parser = ConverterManager.FindConversion(".jnl").Parser;

            // The parser itself throws for an unknown program name.
            Assert.Throws<InvalidKeywordException>(() => parser.Parse("RUN NOSUCHPROGRAM a.inp"));
            // GEN, a prefix shared by GENIE and GENSOD, is rejected as well.
            Assert.Throws<InvalidKeywordException>(() => parser.Parse("RUN GEN a.inp"));
            // Through ConvertRunner the same statement does not throw but becomes an Invalid
            // comment.
            Assert.Equal(Lines("// Invalid: NOSUCHPROGRAM a.inp"), Convert("RUN NOSUCHPROGRAM a.inp\n"));
        }

        [Fact]
        public void UnclosedQuote_RaisesMissingCloseQuotesException()
        {
            // An unclosed quote does not become an Invalid line; the exception leaves Convert.
            Assert.Throws<MissingCloseQuotesException>(() => Convert("PROJECT OPEN 'MyJob\n"));
        }
    }
}
