/*
 * Builds the text of solver command files from the settings of a SestraActivity. The static and
 * eigenvalue generators each fill one StringBuilder in a fixed order: a comment header, the CMAS
 * line, file-name commands (INAM, an optional LNAM, RNAM), ITOP, ELOP, then commands that depend
 * on the analysis, ending with Z. Most commands are preceded by a dashed COMM separator line. Each
 * command helper returns a COMM label row of column names and then the command line, built from
 * fixed-width, right-aligned fields by CreateColumn and CreateLeftColumn. A third public method
 * writes a short key = value file for tension-compression runs, and no member keeps state between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using GALDALOR.Sesam.Manager.Model.Activities;
using GALDALOR.Sesam.Manager.Model.Utilities;

namespace GALDALOR.Sesam.Manager.Model
{
    /// <summary>
    /// This class provides method to generate text file contents for sestra.
    /// These contents are composed of sestra commands.
    /// This class acts more as a toolbox rather than a library. Finer control
    /// of the sestra commands are received by each method.
    /// </summary>
    internal class SestraInputGenerator
    {
        /// <summary>
        /// Value for the first RETR field, used by the static generator when it writes RETR and
        /// always by the eigenvalue generator; CreateColumn turns it into "   3." in a 5-wide
        /// field.
        /// </summary>
        private const string Retracking = "3";

        /// <summary>
        /// Rebuilt on each access as "COMM " followed by dashes up to 80 characters, giving the
        /// comment line that separates commands in the output.
        /// </summary>
        private static string EmptyComCommand
        {
            get
            {
                string line = CreateLeftColumn(5, "COMM", false);
                line = line.PadRight(80, '-');

                return line;
            }
        }

        /// <summary>
        /// Writes three key = value lines joined by explicit CRLF, so the result does not depend on
        /// the platform newline. The fem file name comes from the caller, and the load cases and
        /// folder come from the activity. Values are inserted through their ToString with no
        /// quoting, so a path containing spaces or an equals sign is written as it is.
        /// </summary>
        public static string GetTensionCompressionCmdInputFileContent(SestraActivity activity, string femFile)
         {
            var sb = new StringBuilder();
            sb.AppendFormat("TCLoadCases = {0}\r\n", activity.TCLoadCases);
            sb.AppendFormat("FemFileName = {0}\r\n", femFile);
            sb.AppendFormat("FolderPath = {0}\r\n", activity.Workspace);

            return sb.ToString();
        }

        /// <summary>
        /// Assembles the command file for the static, static reduction, static retracking and
        /// tension-compression types. The order of the AppendLine calls below is the order of
        /// commands in the file, so moving a block moves its command. For a UserDefined activity
        /// the header is still built, and then GetAntp throws NotSupportedException.
        /// </summary>
        public static string GetStaticCmdInputFileContent(SestraActivity activity)
        {
            var sb = new StringBuilder();

            string loadFileFolder;
            // The header ends with a separator appended without a newline; AppendLine here
            // supplies that newline.
            sb.AppendLine(CreateFileHeader(activity));
            // All five CMAS values are computed before the command is written, so WriteCMAS
            // receives them together; molo stays "0" unless the activity's type is Eigenvalue.
            string check = GetCheck(activity);
            string antp = GetAntp(activity);
            string msum = GetMsum(activity);
            string molo = GetMolo(activity);
            string pile = GetPile(activity);
            // A separator also precedes CMAS in this path, so two dash lines appear in a row after
            // the header.
            sb.AppendLine(EmptyComCommand);
            sb.AppendLine(WriteCMAS(check, antp, msum, pile, molo));

            // Tension-compression runs pass an empty path, so only the workspace and
            // InputFilePrefix reach GetSestraPrefix, and the other types also pass InputFilePath.
            // The same prefix is reused later for MNAM.
            var inputFolder = activity.AnalysisType == SestraAnalysisType.TensionCompression
                                              ? SestraHelper.GetSestraPrefix(activity.Workspace, string.Empty, activity.InputFilePrefix)
                                              : SestraHelper.GetSestraPrefix(activity.Workspace, activity.InputFilePath, activity.InputFilePrefix);
            sb.AppendLine(GetInam(inputFolder));

            // LNAM and its separator are written when either the load path or the load prefix has
            // non-whitespace text; if both are blank, neither line appears.
            if (!string.IsNullOrWhiteSpace(activity.LoadFilePath) || !string.IsNullOrWhiteSpace(activity.LoadFilePrefix))
            {
                sb.AppendLine(EmptyComCommand);

                loadFileFolder = activity.AnalysisType == SestraAnalysisType.TensionCompression
                                     ? SestraHelper.GetSestraPrefix(activity.Workspace, string.Empty, activity.LoadFilePrefix)
                                     : SestraHelper.GetSestraPrefix(activity.Workspace, activity.LoadFilePath, activity.LoadFilePrefix);
                sb.AppendLine(GetLnam(loadFileFolder));
            }

            sb.AppendLine(EmptyComCommand);
            // The number is formatted with the invariant culture so the field does not depend on
            // the current locale; CreateColumn then writes 4 as "   4.".
            sb.AppendLine(GetItop(activity.SuperElementNumber.ToString(CultureInfo.InvariantCulture)));

            sb.AppendLine(EmptyComCommand);
            sb.AppendLine(GetElop());

            string cond = GetCond(activity);

            // SOLM appears only with the Multifront static solver, and its COND field is "   1."
            // only for a StaticReduction activity.
            if (activity.StaticEquationSolver == StaticEquationSolver.Multifront)
            {
                sb.AppendLine(EmptyComCommand);
                sb.AppendLine(GetSolm("0", "0", cond, "0", "0"));
            }

            // A reduction writes SAVE and a retracking writes REST, each with 1 in its single
            // value field; the two cannot both appear because they test different analysis types.
            if (activity.AnalysisType == SestraAnalysisType.StaticReduction)
            {
                sb.AppendLine(EmptyComCommand);
                sb.AppendLine(GetSave("1"));
            }

            if (activity.AnalysisType == SestraAnalysisType.StaticRetracking)
            {
                sb.AppendLine(EmptyComCommand);
                sb.AppendLine(GetRest("1"));
            }

            // MNAM is added only when pile-soil interaction is on and the type is retracking or
            // reduction; these are the same conditions under which GetPile gives a non-zero PILE
            // value. It writes the enum name of SestraFileType.SIF in the format column.
            if (activity.PileSoilInteraction)
            {
                if (activity.AnalysisType == SestraAnalysisType.StaticRetracking || activity.AnalysisType == SestraAnalysisType.StaticReduction)
                {
                    sb.AppendLine(EmptyComCommand);
                    sb.AppendLine(GetMnam(inputFolder, SestraFileType.SIF.ToString()));
                }
            }

            // Each entry is compared by exact, case-sensitive text: "Beam distributed loads" sets
            // the beam flag, and any other entry sets the surface flag. Duplicates change nothing
            // and an empty collection leaves both flags at "0"; for example the entries {"Beam
            // distributed loads", "x"} give "1" and "1".
            string beamLoads = "0";
            string surfaceLoad = "0";
            foreach (var item in activity.StoreForPostprocessing)
            {
                if (item == "Beam distributed loads")
                {
                    beamLoads = "1";
                }
                else
                {
                    surfaceLoad = "1";
                }
            }

            // This separator precedes RNAM; the print flags set just below are only used later by
            // CPRI.
            sb.AppendLine(EmptyComCommand);
            // With PrintReaction true, CPRI receives "0" and "1"; with it false, both values are
            // "0".
            string zeroPrint = "0";
            string reactPrint = "1";
            if (activity.PrintReaction == false)
            {
                zeroPrint = "0";
                reactPrint = "0";
            }

            // The output prefix follows the same empty-path rule for tension-compression as the
            // input prefix. GetRnam takes the format first and the prefix second.
            string outputFolder = activity.AnalysisType == SestraAnalysisType.TensionCompression
                                     ? SestraHelper.GetSestraPrefix(activity.Workspace, string.Empty, activity.OutputFilePrefix)
                                     : SestraHelper.GetSestraPrefix(activity.Workspace, activity.OutputFilePath, activity.OutputFilePrefix);
            sb.AppendLine(GetRnam(activity.OutputFileFormat.ToString(), outputFolder));

            // RETR follows RNAM for the Static, StaticRetracking and TensionCompression types, so
            // a StaticReduction file has no RETR.
            if (activity.AnalysisType == SestraAnalysisType.StaticRetracking || activity.AnalysisType == SestraAnalysisType.Static || activity.AnalysisType == SestraAnalysisType.TensionCompression)
            {
                sb.AppendLine(EmptyComCommand);
                sb.AppendLine(GetRetr(Retracking));
            }

            sb.AppendLine(EmptyComCommand);
            sb.AppendLine(GetRsel(beamLoads, surfaceLoad));
            sb.AppendLine(EmptyComCommand);
            sb.AppendLine(GetCpri(zeroPrint, reactPrint));
            sb.AppendLine(EmptyComCommand);
            // Z is appended last and closes the command file.
            sb.AppendLine(GetZ());

            return sb.ToString();
        }

        /// <summary>
        /// Assembles an eigenvalue command file. Unlike the static generator, it writes no
        /// separator before CMAS, places RNAM directly after the file-name commands and before
        /// ITOP, and always writes RETR. inputTFiles is read only when the solver is not
        /// MultifrontLanczos.
        /// </summary>
        public static string GetEigenvalueCmdInputFileContent(SestraActivity activity, IEnumerable<string> inputTFiles)
        {
            var sb = new StringBuilder();
            sb.AppendLine(CreateFileHeader(activity));
            string check = GetCheck(activity);
            string antp = GetAntp(activity);
            string msum = GetMsum(activity);
            string pile = GetPile(activity);
            string molo = GetMolo(activity);
            sb.AppendLine(WriteCMAS(check, antp, msum, pile, molo));

            // The configured paths are always used here; there is no empty-path branch as in the
            // static generator.
            string inputFolder = SestraHelper.GetSestraPrefix(activity.Workspace, activity.InputFilePath, activity.InputFilePrefix);
            sb.AppendLine(GetInam(inputFolder));

            string loadFileFolder;
            if (!string.IsNullOrWhiteSpace(activity.LoadFilePath) || !string.IsNullOrWhiteSpace(activity.LoadFilePrefix))
            {
                sb.AppendLine(EmptyComCommand);
                loadFileFolder = SestraHelper.GetSestraPrefix(activity.Workspace, activity.LoadFilePath, activity.LoadFilePrefix);
                sb.AppendLine(GetLnam(loadFileFolder));
            }

            string outputFolder = SestraHelper.GetSestraPrefix(activity.Workspace, activity.OutputFilePath, activity.OutputFilePrefix);

            sb.AppendLine(EmptyComCommand);
            sb.AppendLine(GetRnam(activity.OutputFileFormat.ToString(), outputFolder));

            sb.AppendLine(EmptyComCommand);
            sb.AppendLine(GetItop(activity.SuperElementNumber.ToString(CultureInfo.InvariantCulture)));

            sb.AppendLine(EmptyComCommand);
            sb.AppendLine(GetElop());

            sb.AppendLine(EmptyComCommand);
            sb.AppendLine(GetRetr(Retracking));

            string zeroPrint = "0";
            string reactPrint = "1";
            if (activity.PrintReaction == false)
            {
                zeroPrint = "0";
                reactPrint = "0";
            }

            sb.AppendLine(EmptyComCommand);
            sb.AppendLine(GetCpri(zeroPrint, reactPrint));

            sb.AppendLine(EmptyComCommand);
            // Only the four listed solvers write a command; any other EigenvalueSolver value
            // leaves the separator with no solver line after it. Shift is passed only to EIGA and
            // EIGS, and the other two solvers ignore it.
            string mode = activity.NumberOfModes.ToString(CultureInfo.InvariantCulture);
            switch (activity.EigenvalueSolver)
            {
                case EigenvalueSolver.MultifrontLanczos:
                    sb.AppendLine(GetEiga(mode, activity.Shift));
                    break;
                case EigenvalueSolver.Householder:
                    sb.AppendLine(GetEigh(mode));
                    break;
                case EigenvalueSolver.Lanczos:
                    sb.AppendLine(GetEigl(mode));
                    break;
                case EigenvalueSolver.Subspace:
                    sb.AppendLine(GetEigs(mode, activity.Shift));
                    break;
            }

            bool isMultifrontSolver = activity.EigenvalueSolver == EigenvalueSolver.MultifrontLanczos;

            // In the IDTY section, print the top level superelement
            // for multifront eigensolver. For other eigensolvers, all the
            // files that appear in the IDTY section must be numerica
            // representations of levels of superelements.
            var elementList = new List<int> { activity.SuperElementNumber };
            if (!isMultifrontSolver)
            {
                // Get the superelement number fo each input T.SIF file, for eg. get 3
                // for input file A_3.T.SIF and store it
                var numbers = from f in inputTFiles select SesamFileHelper.GetSuperelementNumberFromFile(f, "T");
                // The query is deferred and runs during AddRange, so an exception raised while
                // parsing a file name surfaces at this call.
                elementList.AddRange(numbers);
            }

            // Distinct followed by ascending order removes any number that repeats the top
            // superelement or another file. For example, top 4 with files numbered 3, 4 and 2
            // gives pairs for 2, 3 and 4, in that order.
            foreach (int i in (from e in elementList.Distinct() orderby e select e))
            {
                sb.AppendLine(EmptyComCommand);
                // Each number gets an IDTY followed by a DYMA with "1", each after a separator, so
                // n distinct numbers produce 2n commands.
                sb.AppendLine(GetIdty(Convert.ToString(i)));
                sb.AppendLine(EmptyComCommand);
                sb.AppendLine(GetDyma("1"));
            }

            sb.AppendLine(EmptyComCommand);
            sb.AppendLine(GetZ());
            return sb.ToString();
        }

        #region Common commands for sestra

        /// <summary>
        /// CHECK is "1" when DataCheckOnly is set and "0" otherwise.
        /// </summary>
        private static string GetCheck(SestraActivity activity)
        {
            string check = activity.DataCheckOnly ? "1" : "0";

            return check;
        }

        /// <summary>
        /// Maps the analysis type to the ANTP value: the four static kinds give "1" and Eigenvalue
        /// gives "2". UserDefined throws NotSupportedException, and an unlisted type falls through
        /// and returns an empty string, which CreateColumn writes as five blanks.
        /// </summary>
        private static string GetAntp(SestraActivity activity)
        {
            string antp = string.Empty;
            switch (activity.AnalysisType)
            {
                case SestraAnalysisType.Static:
                case SestraAnalysisType.StaticReduction:
                case SestraAnalysisType.StaticRetracking:
                case SestraAnalysisType.TensionCompression:
                    antp = "1";
                    break;
                case SestraAnalysisType.Eigenvalue:
                    antp = "2";
                    break;
                case SestraAnalysisType.UserDefined:
                    throw new NotSupportedException();
            }

            return antp;
        }

        private static string GetMsum(SestraActivity activity)
        {
            // MSUM is "1" when CenterOfGravity is set.
            string msum = activity.CenterOfGravity ? "1" : "0";

            return msum;
        }

        private static string GetMolo(SestraActivity activity)
        {
            string molo = "0";

            // MOLO is "1" only when the analysis is Eigenvalue and EarthquakeAnalysis is set
            // together; every other combination gives "0".
            if (activity.AnalysisType == SestraAnalysisType.Eigenvalue && activity.EarthquakeAnalysis)
            {
                molo = "1";
            }

            return molo;
        }

        /// <summary>
        /// PILE depends on both the type and PileSoilInteraction: reduction with interaction gives
        /// "1", retracking with interaction gives "2", and every other listed case gives "0".
        /// UserDefined throws, and an unlisted type returns an empty string that becomes a blank
        /// field.
        /// </summary>
        private static string GetPile(SestraActivity activity)
        {
            string pile = string.Empty;

            switch (activity.AnalysisType)
            {
                case SestraAnalysisType.Static:
                case SestraAnalysisType.Eigenvalue:
                case SestraAnalysisType.TensionCompression:
                    pile = "0";
                    break;
                case SestraAnalysisType.StaticReduction:
                    pile = activity.PileSoilInteraction ? "1" : "0";
                    break;
                case SestraAnalysisType.StaticRetracking:
                    pile = activity.PileSoilInteraction ? "2" : "0";
                    break;
                case SestraAnalysisType.UserDefined:
                    throw new NotSupportedException();
            }

            return pile;
        }

        private static string GetCond(SestraActivity activity)
        {
            // COND is "1" only for StaticReduction; its only use is the SOLM command, which is
            // written only with the Multifront solver.
            string cond = activity.AnalysisType == SestraAnalysisType.StaticReduction ? "1" : "0";

            return cond;
        }

        /// <summary>
        /// Builds the opening comment block: a timestamp, a HEAD line with the job and activity
        /// names, the superelement, a description of the analysis, the solver line and two rows
        /// showing field widths. It ends with a separator and no trailing newline, which the caller
        /// adds.
        /// </summary>
        private static string CreateFileHeader(SestraActivity activity)
        {
            string defaultName = string.Empty;
            // Tension-compression shares the Static description; UserDefined and any unlisted type
            // leave the description line empty.
            switch (activity.AnalysisType)
            {
                case SestraAnalysisType.Eigenvalue:
                    defaultName = "Eigenvalue analysis";
                    break;
                case SestraAnalysisType.Static:
                case SestraAnalysisType.TensionCompression:
                    defaultName = "Static analysis";
                    break;
                case SestraAnalysisType.StaticReduction:
                    defaultName = "Static reduction of structure";
                    break;
                case SestraAnalysisType.StaticRetracking:
                    defaultName = "Static retracking of structure";
                    break;
            }

            var fileHeader = new StringBuilder();
            fileHeader.Append(CreateLeftColumn(5, "COMM", false));
            // DateTime.Now is formatted with the current culture, so the header text differs from
            // run to run.
            fileHeader.AppendLine("Generated by Sesam Manager: " + DateTime.Now);
            fileHeader.AppendLine(EmptyComCommand);
            fileHeader.Append(CreateLeftColumn(5, "HEAD", false));
            // The job is looked up from the activity each time a header is built, and its name
            // forms the first part of the HEAD text.
            Job job = activity.FindJob();
            fileHeader.AppendLine(string.Format("{0} - {1}", job.Name, activity.Name));
            fileHeader.Append(CreateLeftColumn(5, "COMM", false));
            fileHeader.AppendLine("Superelement: " + activity.SuperElementNumber);
            fileHeader.Append(CreateLeftColumn(5, "COMM", false));
            fileHeader.AppendLine(defaultName);
            // The solver line defaults to supermatrix and switches to multifront for that static
            // solver. For an Eigenvalue analysis the line is replaced entirely, for example
            // "Lanczos eigenvalue analysis requesting 10 modes" from the enum name and mode count,
            // and the static solver setting is then ignored.
            string solverUsed = "Supermatrix solver used";
            if (activity.StaticEquationSolver == StaticEquationSolver.Multifront)
            {
                solverUsed = "Multifront solver used";
            }

            if (activity.AnalysisType == SestraAnalysisType.Eigenvalue)
            {
                solverUsed = activity.EigenvalueSolver + " eigenvalue analysis requesting " + activity.NumberOfModes + " modes";
            }

            fileHeader.Append(CreateLeftColumn(5, "COMM", false));
            fileHeader.AppendLine(solverUsed);

            fileHeader.AppendLine(EmptyComCommand);
            fileHeader.Append(CreateLeftColumn(5, "COMM", false));
            fileHeader.AppendLine("Data Formats - the numbers are right adjusted in the fields");
            fileHeader.Append(CreateLeftColumn(5, "COMM", false));
            // After the 5-character COMM keyword, the first ruler shows nine 5-wide fields and
            // three 10-wide fields, and the second shows one 5-wide field and seven 10-wide
            // fields; both reach 80 columns. WriteCMAS, GetItop and most other helpers follow the
            // first layout.
            fileHeader.AppendLine("<-1-><-2-><-3-><-4-><-5-><-6-><-7-><-8-><-9-><---10---><---11---><---12--->");
            fileHeader.Append(CreateLeftColumn(5, "COMM", false));
            fileHeader.AppendLine("<-1-><----2---><----3---><----4---><----5---><----6---><----7---><----8--->");
            fileHeader.Append(EmptyComCommand);

            return fileHeader.ToString();
        }

        /// <summary>
        /// Writes the CMAS label row and then the command, both laid out as a 5-character keyword,
        /// nine 5-wide fields and three 10-wide fields, so each value sits under its label. STIF,
        /// RTOP, LBCK, CSIGN and SIGM are fixed at "0", two columns stay blank, and pile "2"
        /// becomes "   2.". As in every helper here, the command line has no trailing newline, so
        /// the caller appends it with AppendLine.
        /// </summary>
        private static string WriteCMAS(string check, string antp, string msum, string pile, string molo)
        {
            var sb = new StringBuilder();

            // Write both comment and command
            sb.Append(CreateLeftColumn(5, "COMM", false));
            sb.Append(CreateColumn(5, "CHECK", false));
            sb.Append(CreateColumn(5, "ANTP", false));
            sb.Append(CreateColumn(5, "MSUM", false));
            sb.Append(CreateColumn(5, "MOLO", false));
            sb.Append(CreateColumn(5, "STIF", false));
            sb.Append(CreateColumn(5, "RTOP", false));
            sb.Append(CreateColumn(5, "LBCK", false));
            sb.Append(CreateColumn(5, string.Empty, false));
            sb.Append(CreateColumn(5, "PILE", false));
            sb.Append(CreateColumn(10, "CSIGN", false));
            sb.Append(CreateColumn(10, "SIGM", false));
            sb.Append(CreateColumn(10, string.Empty, false));
            sb.AppendLine();

            sb.Append(CreateLeftColumn(5, "CMAS", false));
            sb.Append(CreateColumn(5, check, true));
            sb.Append(CreateColumn(5, antp, true));
            sb.Append(CreateColumn(5, msum, true));
            sb.Append(CreateColumn(5, molo, true));
            sb.Append(CreateColumn(5, "0", true));
            sb.Append(CreateColumn(5, "0", true));
            sb.Append(CreateColumn(5, "0", true));
            sb.Append(CreateColumn(5, string.Empty, true));
            sb.Append(CreateColumn(5, pile, true));
            sb.Append(CreateColumn(10, "0", true));
            sb.Append(CreateColumn(10, "0", true));
            sb.Append(CreateColumn(10, string.Empty, true));

            return sb.ToString();
        }

        /// <summary>
        /// Right-aligns a value in a field of the given width by padding on the left. When
        /// requested, a point is appended to a non-empty value that is shorter than the width and
        /// has no point yet: ("1", 5) gives "   1.", "1.5" becomes "  1.5" and an empty value
        /// becomes five blanks. A value as long as the width or longer gets no point and no
        /// padding, so it widens the line and shifts later columns. A null value throws on Length.
        /// </summary>
        private static string CreateColumn(int length, string colValue, bool addDescimalPoint)
        {
            if (colValue.Length != 0 && colValue.Length < length)
            {
                if (addDescimalPoint && !colValue.Contains("."))
                {
                    colValue = colValue + ".";
                }
            }

            colValue = colValue.PadLeft(length);

            return colValue;
        }

        /// <summary>
        /// Left-aligns a value by padding on the right, for example "Z" becomes "Z    " and "COMM"
        /// becomes "COMM ". Every call here passes false for the point option, so only the padding
        /// applies.
        /// </summary>
        private static string CreateLeftColumn(int length, string colValue, bool addDescimalPoint)
        {
            if (colValue.Length != 0 && colValue.Length < length)
            {
                if (addDescimalPoint)
                {
                    colValue = colValue + ".";
                }
            }

            colValue = colValue.PadRight(length);

            return colValue;
        }

        /// <summary>
        /// Only the first field carries a value, the top superelement number with a point, for
        /// example "ITOP    4.", followed by 70 blanks for an 80-character line.
        /// </summary>
        private static string GetItop(string topSuperElementNumber)
        {
            var sb = new StringBuilder();

            // Write both comment and command
            sb.Append(CreateLeftColumn(5, "COMM", false));
            sb.Append(CreateColumn(5, "ITP1", false));
            sb.Append(CreateColumn(5, string.Empty, false));
            sb.Append(CreateColumn(5, string.Empty, false));
            sb.Append(CreateColumn(5, string.Empty, false));
            sb.Append(CreateColumn(5, string.Empty, false));
            sb.Append(CreateColumn(5, string.Empty, false));
            sb.Append(CreateColumn(5, string.Empty, false));
            sb.Append(CreateColumn(5, string.Empty, false));
            sb.Append(CreateColumn(5, string.Empty, false));
            sb.Append(CreateColumn(10, string.Empty, false));
            sb.Append(CreateColumn(10, string.Empty, false));
            sb.AppendLine(CreateColumn(10, string.Empty, false));

            sb.Append(CreateLeftColumn(5, "ITOP", false));
            sb.Append(CreateColumn(5, topSuperElementNumber, true));
            sb.Append(CreateColumn(70, string.Empty, false));

            return sb.ToString();
        }

        /// <summary>
        /// The values go under the SOLVE, ORDER, COND, INFO and CACHE labels, with blank fields
        /// kept between them so their positions match the label row. SOLVE is written without a
        /// point, the others with one, and MFRWORK is fixed at "0.".
        /// </summary>
        private static string GetSolm(string solve, string order, string cond, string info, string cache)
        {
            var sb = new StringBuilder();

            // Write both comment and command
            sb.Append(CreateLeftColumn(5, "COMM", false));
            sb.Append(CreateColumn(5, "SOLVE", false));
            sb.Append(CreateColumn(5, string.Empty, false));
            sb.Append(CreateColumn(5, "ORDER", false));
            sb.Append(CreateColumn(5, string.Empty, false));
            sb.Append(CreateColumn(5, string.Empty, false));
            sb.Append(CreateColumn(5, "COND", false));
            sb.Append(CreateColumn(5, "INFO", false));
            sb.Append(CreateColumn(5, string.Empty, false));
            sb.Append(CreateColumn(5, "CACHE", false));
            sb.Append(CreateColumn(10, "MFRWORK", false));
            sb.Append(CreateColumn(10, string.Empty, false));
            sb.AppendLine(CreateColumn(10, string.Empty, false));

            sb.Append(CreateLeftColumn(5, "SOLM", false));
            sb.Append(CreateColumn(5, solve, false));
            sb.Append(CreateColumn(5, string.Empty, false));
            sb.Append(CreateColumn(5, order, true));
            sb.Append(CreateColumn(5, string.Empty, false));
            sb.Append(CreateColumn(5, string.Empty, false));
            sb.Append(CreateColumn(5, cond, true));
            sb.Append(CreateColumn(5, info, true));
            sb.Append(CreateColumn(5, string.Empty, false));
            sb.Append(CreateColumn(5, cache, true));
            sb.Append(CreateColumn(10, "0", true));
            sb.Append(CreateColumn(20, string.Empty, false));

            return sb.ToString();
        }

        /// <summary>
        /// The PREF label field is as wide as the prefix, with a minimum of 5, so the right-aligned
        /// label ends above the last character of a prefix of 5 or more characters. For example, a
        /// 12-character prefix gives a label field of 12. The prefix is appended raw after the
        /// keyword, so a null or empty prefix leaves just "INAM ".
        /// </summary>
        private static string GetInam(string inputFolder)
        {
            var sb = new StringBuilder();

            int prefLength = 5;
            if (!string.IsNullOrEmpty(inputFolder))
            {
                prefLength = inputFolder.Length > 5 ? inputFolder.Length : 5;
            }

            // Write both comment and command
            sb.Append(CreateLeftColumn(5, "COMM", false));
            sb.Append(CreateColumn(prefLength, "PREF", false));
            sb.Append(CreateColumn(5, string.Empty, false));
            sb.AppendLine(CreateColumn(20, "FORMAT", false));

            sb.Append(CreateLeftColumn(5, "INAM", false));
            sb.Append(inputFolder);

            return sb.ToString();
        }

        /// <summary>
        /// Uses the same layout as GetInam, with the LNAM keyword and the load-file prefix.
        /// </summary>
        private static string GetLnam(string loadFileFolder)
        {
            var sb = new StringBuilder();

            int prefLength = 5;
            if (!string.IsNullOrEmpty(loadFileFolder))
            {
                prefLength = loadFileFolder.Length > 5 ? loadFileFolder.Length : 5;
            }

            // Write both comment and command
            sb.Append(CreateLeftColumn(5, "COMM", false));
            sb.Append(CreateColumn(prefLength, "PREF", false));
            sb.Append(CreateColumn(5, string.Empty, false));
            sb.AppendLine(CreateColumn(20, "FORMAT", false));

            sb.Append(CreateLeftColumn(5, "LNAM", false));
            sb.Append(loadFileFolder);

            return sb.ToString();
        }

        /// <summary>
        /// Unlike INAM and LNAM, the prefix goes through CreateColumn in a field of the computed
        /// width: a prefix of 5 or more characters is written unchanged and a shorter one is
        /// right-aligned to 5. The format is right-aligned in a 20-wide field under FORMAT. A null
        /// prefix passes the width check but throws inside CreateColumn.
        /// </summary>
        private static string GetMnam(string prefix, string format)
        {
            var sb = new StringBuilder();

            int prefLength = 5;
            if (!string.IsNullOrWhiteSpace(prefix))
            {
                prefLength = prefix.Length > 5 ? prefix.Length : 5;
            }

            // Write both comment and command
            sb.Append(CreateLeftColumn(5, "COMM", false));
            sb.Append(CreateColumn(prefLength, "PREF", false));
            sb.Append(CreateColumn(5, string.Empty, false));
            sb.AppendLine(CreateColumn(20, "FORMAT", false));

            sb.Append(CreateLeftColumn(5, "MNAM", false));
            sb.Append(CreateColumn(prefLength, prefix, false));
            sb.Append(CreateColumn(5, string.Empty, false));
            sb.Append(CreateColumn(20, format, false));

            return sb.ToString();
        }

        /// <summary>
        /// Uses the same layout as GetMnam with the RNAM keyword. Note the parameter order, format
        /// before prefix, which both callers follow.
        /// </summary>
        private static string GetRnam(string format, string prefix)
        {
            var sb = new StringBuilder();

            int prefLength = 5;
            if (!string.IsNullOrWhiteSpace(prefix))
            {
                prefLength = prefix.Length > 5 ? prefix.Length : 5;
            }

            // Write both comment and command
            sb.Append(CreateLeftColumn(5, "COMM", false));
            sb.Append(CreateColumn(prefLength, "PREF", false));
            sb.Append(CreateColumn(5, string.Empty, false));
            sb.AppendLine(CreateColumn(20, "FORMAT", false));

            sb.Append(CreateLeftColumn(5, "RNAM", false));
            sb.Append(CreateColumn(prefLength, prefix, false));
            sb.Append(CreateColumn(5, string.Empty, false));
            sb.Append(CreateColumn(20, format, false));

            return sb.ToString();
        }

        /// <summary>
        /// Puts the given value under RTRA and "0." under PRNT, STOR and EQUI, followed by a blank
        /// 55-wide tail, for 80 characters. With the Retracking constant, the line begins "RETR
        /// 3.   0.   0.   0.".
        /// </summary>
        private static string GetRetr(string retracking)
        {
            var sb = new StringBuilder();

            // Write both comment and command
            sb.Append(CreateLeftColumn(5, "COMM", false));
            sb.Append(CreateColumn(5, "RTRA", false));
            sb.Append(CreateColumn(5, "PRNT", false));
            sb.Append(CreateColumn(5, "STOR", false));
            sb.AppendLine(CreateColumn(5, "EQUI", false));

            sb.Append(CreateLeftColumn(5, "RETR", false));
            sb.Append(CreateColumn(5, retracking, true));
            sb.Append(CreateColumn(5, "0", true));
            sb.Append(CreateColumn(5, "0", true));
            sb.Append(CreateColumn(5, "0", true));
            sb.Append(CreateColumn(55, string.Empty, true));

            return sb.ToString();
        }

        /// <summary>
        /// A blank 5-wide field, then the value right-aligned in a 10-wide field under FSAV, then
        /// 60 blanks; "1" becomes "        1.".
        /// </summary>
        private static string GetSave(string fsav)
        {
            var sb = new StringBuilder();

            // Write both comment and command
            sb.Append(CreateLeftColumn(5, "COMM", false));
            sb.Append(CreateColumn(5, string.Empty, false));
            sb.Append(CreateColumn(10, "FSAV", false));
            sb.Append(CreateColumn(60, string.Empty, false));
            sb.AppendLine();

            sb.Append(CreateLeftColumn(5, "SAVE", false));
            sb.Append(CreateColumn(5, string.Empty, false));
            sb.Append(CreateColumn(10, fsav, true));
            sb.Append(CreateColumn(60, string.Empty, false));

            return sb.ToString();
        }

        /// <summary>
        /// Uses the same layout as GetSave, with the REST keyword and the FREST label.
        /// </summary>
        private static string GetRest(string fsav)
        {
            var sb = new StringBuilder();

            // Write both comment and command
            sb.Append(CreateLeftColumn(5, "COMM", false));
            sb.Append(CreateColumn(5, string.Empty, false));
            sb.Append(CreateColumn(10, "FREST", false));
            sb.Append(CreateColumn(60, string.Empty, false));
            sb.AppendLine();

            sb.Append(CreateLeftColumn(5, "REST", false));
            sb.Append(CreateColumn(5, string.Empty, false));
            sb.Append(CreateColumn(10, fsav, true));
            sb.Append(CreateColumn(60, string.Empty, false));

            return sb.ToString();
        }

        /// <summary>
        /// Only the fields under ISE1 and ISE7 vary, taking beamLoads and surfaceLoad; the other
        /// six are "0.". For example, the flags "1" and "0" give "RSEL    1.   0.   0.   0.   0.
        /// 0.   0.   0." and then a 35-wide blank field.
        /// </summary>
        private static string GetRsel(string beamLoads, string surfaceLoad)
        {
            var sb = new StringBuilder();

            // Write both comment and command
            sb.Append(CreateLeftColumn(5, "COMM", false));
            sb.Append(CreateColumn(5, "ISE1", false));
            sb.Append(CreateColumn(5, "ISE2", false));
            sb.Append(CreateColumn(5, "ISE3", false));
            sb.Append(CreateColumn(5, "ISE4", false));
            sb.Append(CreateColumn(5, "ISE5", false));
            sb.Append(CreateColumn(5, "ISE6", false));
            sb.Append(CreateColumn(5, "ISE7", false));
            sb.Append(CreateColumn(5, "ISE8", false));
            sb.Append(CreateColumn(5, string.Empty, false));
            sb.Append(CreateColumn(10, string.Empty, false));
            sb.Append(CreateColumn(10, string.Empty, false));
            sb.AppendLine(CreateColumn(10, string.Empty, false));

            sb.Append(CreateLeftColumn(5, "RSEL", false));
            sb.Append(CreateColumn(5, beamLoads, true));
            sb.Append(CreateColumn(5, "0", true));
            sb.Append(CreateColumn(5, "0", true));
            sb.Append(CreateColumn(5, "0", true));
            sb.Append(CreateColumn(5, "0", true));
            sb.Append(CreateColumn(5, "0", true));
            sb.Append(CreateColumn(5, surfaceLoad, true));
            sb.Append(CreateColumn(5, "0", true));
            sb.Append(CreateColumn(35, string.Empty, false));

            return sb.ToString();
        }

        /// <summary>
        /// Writes the two print values as the first two fields under ZPRI and PREA; for example "0"
        /// and "1" give "CPRI    0.   1." and then blanks.
        /// </summary>
        private static string GetCpri(string zeroPrint, string reactPrint)
        {
            var sb = new StringBuilder();

            // Write both comment and command
            sb.Append(CreateLeftColumn(5, "COMM", false));
            sb.Append(CreateColumn(5, "ZPRI", false));
            sb.Append(CreateColumn(5, "PREA", false));
            sb.Append(CreateColumn(5, string.Empty, false));
            sb.Append(CreateColumn(5, string.Empty, false));
            sb.Append(CreateColumn(5, string.Empty, false));
            sb.Append(CreateColumn(5, string.Empty, false));
            sb.Append(CreateColumn(5, string.Empty, false));
            sb.Append(CreateColumn(5, string.Empty, false));
            sb.Append(CreateColumn(5, string.Empty, false));
            sb.Append(CreateColumn(10, string.Empty, false));
            sb.Append(CreateColumn(10, string.Empty, false));
            sb.AppendLine(CreateColumn(10, string.Empty, false));

            sb.Append(CreateLeftColumn(5, "CPRI", false));
            sb.Append(CreateColumn(5, zeroPrint, true));
            sb.Append(CreateColumn(5, reactPrint, true));
            sb.Append(CreateColumn(35, string.Empty, false));

            return sb.ToString();
        }

        /// <summary>
        /// Z is the only command written without a label row: the keyword followed by 75 blanks.
        /// </summary>
        private static string GetZ()
        {
            var sb = new StringBuilder();

            // Write command only
            sb.Append(CreateLeftColumn(5, "Z", false));
            sb.Append(CreateColumn(75, string.Empty, false));

            return sb.ToString();
        }

        #endregion

        #region Sestra Eigenvalue specific commands

        /// <summary>
        /// Writes the mode count under ENR and the shift in the last 10-wide column, under SHIFT,
        /// with 60 blanks between them. A null shift becomes a blank field, and a shift such as
        /// "0.5" keeps its own point.
        /// </summary>
        private static string GetEiga(string mode, string shift)
        {
            var sb = new StringBuilder();

            // Write both comment and command
            sb.Append(CreateLeftColumn(5, "COMM", false));
            sb.Append(CreateColumn(5, "ENR", false));
            sb.Append(CreateColumn(5, string.Empty, false));
            sb.Append(CreateColumn(5, "ITMAX", false));
            sb.Append(CreateColumn(5, "NVEC", false));
            sb.Append(CreateColumn(5, "EPS", false));
            sb.Append(CreateColumn(5, "RID", false));
            sb.Append(CreateColumn(5, string.Empty, false));
            sb.Append(CreateColumn(5, string.Empty, false));
            sb.Append(CreateColumn(5, "PRNT", false));
            sb.Append(CreateColumn(10, "ELOW", false));
            sb.Append(CreateColumn(10, "EHIGH", false));
            sb.AppendLine(CreateColumn(10, "SHIFT", false));

            sb.Append(CreateLeftColumn(5, "EIGA", false));
            sb.Append(CreateColumn(5, mode, true));
            sb.Append(CreateColumn(60, string.Empty, false));
            sb.Append(CreateColumn(10, shift ?? string.Empty, true));

            return sb.ToString();
        }

        /// <summary>
        /// Only the ENR field is filled, from the mode count; the rest of the line is blank.
        /// </summary>
        private static string GetEigh(string mode)
        {
            var sb = new StringBuilder();

            // Write both comment and command
            sb.Append(CreateLeftColumn(5, "COMM", false));
            sb.Append(CreateColumn(5, "ENR", false));
            sb.Append(CreateColumn(5, "SKIP", false));
            sb.Append(CreateColumn(5, "ENOT", false));
            sb.Append(CreateColumn(5, string.Empty, false));
            sb.Append(CreateColumn(5, string.Empty, false));
            sb.Append(CreateColumn(5, "RID", false));
            sb.Append(CreateColumn(5, string.Empty, false));
            sb.Append(CreateColumn(5, "IU", false));
            sb.Append(CreateColumn(5, "PRNT", false));
            sb.Append(CreateColumn(10, "ES1", false));
            sb.Append(CreateColumn(10, "ES2", false));
            sb.AppendLine(CreateColumn(10, string.Empty, false));

            sb.Append(CreateLeftColumn(5, "EIGH", false));
            sb.Append(CreateColumn(5, mode, true));
            sb.Append(CreateColumn(70, string.Empty, false));

            return sb.ToString();
        }

        /// <summary>
        /// Like EIGH, only the mode count is written, under ENR.
        /// </summary>
        private static string GetEigl(string mode)
        {
            var sb = new StringBuilder();

            // Write both comment and command
            sb.Append(CreateLeftColumn(5, "COMM", false));
            sb.Append(CreateColumn(5, "ENR", false));
            sb.Append(CreateColumn(5, string.Empty, false));
            sb.Append(CreateColumn(5, "MAX", false));
            sb.Append(CreateColumn(5, "NBLO", false));
            sb.Append(CreateColumn(5, "NFIG", false));
            sb.Append(CreateColumn(5, "RID", false));
            sb.Append(CreateColumn(5, string.Empty, false));
            sb.Append(CreateColumn(5, "IU", false));
            sb.Append(CreateColumn(5, "PRNT", false));
            sb.Append(CreateColumn(10, string.Empty, false));
            sb.Append(CreateColumn(10, string.Empty, false));
            sb.AppendLine(CreateColumn(10, string.Empty, false));

            sb.Append(CreateLeftColumn(5, "EIGL", false));
            sb.Append(CreateColumn(5, mode, true));
            sb.Append(CreateColumn(70, string.Empty, false));

            return sb.ToString();
        }

        /// <summary>
        /// Places the shift 40 characters after the mode field, in columns 51 to 60 under the ESHI
        /// label, instead of the last column as in EIGA. For example, mode "10" and shift "2" give
        /// "EIGS   10.", then 40 blanks, then "        2.".
        /// </summary>
        private static string GetEigs(string mode, string shift)
        {
            var sb = new StringBuilder();

            // Write both comment and command
            sb.Append(CreateLeftColumn(5, "COMM", false));
            sb.Append(CreateColumn(5, "ENR", false));
            sb.Append(CreateColumn(5, string.Empty, false));
            sb.Append(CreateColumn(5, "MNIT", false));
            sb.Append(CreateColumn(5, "ICQ", false));
            sb.Append(CreateColumn(5, string.Empty, false));
            sb.Append(CreateColumn(5, "RID", false));
            sb.Append(CreateColumn(5, "IOPS", false));
            sb.Append(CreateColumn(5, "IU", false));
            sb.Append(CreateColumn(5, "PRNT", false));
            sb.Append(CreateColumn(10, "ESHI", false));
            sb.Append(CreateColumn(10, string.Empty, false));
            sb.AppendLine(CreateColumn(10, "EPS", false));

            sb.Append(CreateLeftColumn(5, "EIGS", false));
            sb.Append(CreateColumn(5, mode, true));
            sb.Append(CreateColumn(40, string.Empty, false));
            sb.Append(CreateColumn(10, shift ?? string.Empty, true));
            sb.Append(CreateColumn(20, string.Empty, false));

            return sb.ToString();
        }

        /// <summary>
        /// Writes the given number under SELTY, for example "2" becomes "IDTY    2.", followed by
        /// 70 blanks.
        /// </summary>
        private static string GetIdty(string topSuperElementNumber)
        {
            var sb = new StringBuilder();

            // Write both comment and command
            sb.Append(CreateLeftColumn(5, "COMM", false));
            sb.Append(CreateColumn(5, "SELTY", false));
            sb.Append(CreateColumn(5, string.Empty, false));
            sb.Append(CreateColumn(5, string.Empty, false));
            sb.Append(CreateColumn(5, string.Empty, false));
            sb.Append(CreateColumn(5, string.Empty, false));
            sb.Append(CreateColumn(5, string.Empty, false));
            sb.Append(CreateColumn(5, string.Empty, false));
            sb.Append(CreateColumn(5, string.Empty, false));
            sb.Append(CreateColumn(5, string.Empty, false));
            sb.Append(CreateColumn(10, string.Empty, false));
            sb.Append(CreateColumn(10, string.Empty, false));
            sb.AppendLine(CreateColumn(10, string.Empty, false));

            sb.Append(CreateLeftColumn(5, "IDTY", false));
            sb.Append(CreateColumn(5, topSuperElementNumber, true));
            sb.Append(CreateColumn(70, string.Empty, false));

            return sb.ToString();
        }

        /// <summary>
        /// IMAS fills the first field. The 70-wide tail is empty, so its point flag has no effect
        /// and the tail stays blank.
        /// </summary>
        private static string GetDyma(string imas)
        {
            var sb = new StringBuilder();

            // Write both comment and command
            sb.Append(CreateLeftColumn(5, "COMM", false));
            sb.Append(CreateColumn(5, "IMAS", false));
            sb.Append(CreateColumn(5, "IDNA", false));
            sb.Append(CreateColumn(5, "ISST", false));
            sb.Append(CreateColumn(5, string.Empty, false));
            sb.Append(CreateColumn(5, string.Empty, false));
            sb.Append(CreateColumn(5, string.Empty, false));
            sb.Append(CreateColumn(5, string.Empty, false));
            sb.Append(CreateColumn(5, string.Empty, false));
            sb.Append(CreateColumn(5, string.Empty, false));
            sb.Append(CreateColumn(10, string.Empty, false));
            sb.Append(CreateColumn(10, string.Empty, false));
            sb.AppendLine(CreateColumn(10, string.Empty, false));

            sb.Append(CreateLeftColumn(5, "DYMA", false));
            sb.Append(CreateColumn(5, imas, true));
            sb.Append(CreateColumn(70, string.Empty, true));

            return sb.ToString();
        }

        #endregion

        /// <summary>
        /// ELOP takes no input: a 15-wide blank gap, then "   1." under the WCOR label, giving a
        /// 25-character line.
        /// </summary>
        private static string GetElop()
        {
            var sb = new StringBuilder();

            // Write both comment and command
            sb.Append(CreateLeftColumn(5, "COMM", false));
            sb.Append(CreateColumn(15, string.Empty, false));
            sb.Append(CreateColumn(5, "WCOR", false));
            sb.AppendLine();

            sb.Append(CreateLeftColumn(5, "ELOP", false));
            sb.Append(CreateColumn(15, string.Empty, false));
            sb.Append(CreateColumn(5, "1", true));

            return sb.ToString();
        }
    }
}
