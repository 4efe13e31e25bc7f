/*
 * Turns an ordered list of Behavior objects into script text by filling each behavior's template
 * for LangType with its parameters. ConvertFromBehaviors first calls PrepareConversion, which
 * moves project open/create behaviors to the start of their project segment. It then walks the
 * list: project verbs are emitted directly, file verbs are dropped or emitted depending on the
 * settings, Run verbs go through RunCommand to get activity and sequence names, and the Set*
 * database verbs wait in a queue until the next Run. The IsTranslateMode and
 * IncludeExecutionCommand settings decide which lines are written and whether Run() calls appear.
 * The whole text is finally passed through Resolver.
 */
namespace GALDALOR.Sesam.Manager.ScriptConverter.Js
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using GALDALOR.ApplicationVersionManager.Core;
    using GALDALOR.Sesam.Manager.ScriptConverter.Core;
    using GALDALOR.Commons.ComponentModel;
    using GALDALOR.Sesam.Manager.Common;

    public sealed class JsConverter : IConvert
    {
        /// <summary>
        /// Parameter key that RunCommand fills with the generated activity name, both on the Run
        /// behavior and on the queued dependent behaviors, so their templates can refer to that
        /// activity.
        /// </summary>
        private const string ActivityParameter = "$activity$";
        private const string ConvertModeSettingKey = "IsTranslateMode";
        private const string IncludeExecutionCommandSetingKey = "IncludeExecutionCommand";
        private const string SequenceKey = "sequence";
        /// <summary>
        /// Application names read once from configuration in the constructor; FormatAppName matches
        /// Run app names against them.
        /// </summary>
        private readonly string[] _sesamSupportName;
        /// <summary>
        /// True from the first PileSoil Run of a group until the next non-PileSoil Run; it carries
        /// state between RunCommand calls and is reset at the end of ConvertFromBehaviors.
        /// </summary>
        private bool _inPileSoil;

        public JsConverter(Language language)
        {
            LangType = language;
            Resolver = new JsResolve();
            Settings = new Dictionary<string, object>();
            // Each new instance opens the executable's configuration file.
            _sesamSupportName = GetSesamApplications().ToArray();
            _inPileSoil = false;
        }

        private IEnumerable<string> GetSesamApplications()
        {
            var configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // The explicit cast throws if the section exists but is not an appSettings-style
            // section; a missing section gives an empty list.
            var sesamApplicationsSection = (AppSettingsSection)configuration.GetSection("supportedSesamApplications");
            if (sesamApplicationsSection != null) {
                // Returns the setting values, not the keys, in the order of the keys.
                return sesamApplicationsSection.Settings.AllKeys.Select( key => sesamApplicationsSection.Settings[key].Value).ToList();
            }
            return new List<string>();
        }

        /// <summary>
        /// Run verbs whose suffix after "Run" matches one of these, ignoring case, get their
        /// program path from the default installed application.
        /// </summary>
        private readonly string[] _generalAppName = new string[] { "Wadam", "Prewad" };
        /// <summary>
        /// Verbs held back in the queue until the next Run command, so they can receive that run's
        /// activity name.
        /// </summary>
        private readonly string[] _dependBehavior = new string[]
                                                        {
                                                            "SetResultPrefix", "SetDatabaseStatusNew",
                                                            "SetDatabaseName", "SetDatabaseStatusOld",                                                            
                                                        };
        /// <summary>
        /// PrepareConversion moves behaviors with these verbs to the start of their project
        /// segment.
        /// </summary>
        private readonly string[] _newProjectBehavior = new string[]
                                                  {
                                                      "ProjectOpen",
                                                      "ProjectCreate",
                                                      "ProjectCreateWithDesc"
                                                  };
        /// <summary>
        /// Parameter keys treated as paths; ConvertFromBehavior prefixes relative values with
        /// "_repository".
        /// </summary>
        private readonly string[] _fileParameters = new string[]
                                                        {
                                                            "$file$", 
                                                            "$source$",
                                                            "$target$",
                                                            "$inputfile$"
                                                        };


        /// <summary>
        /// Gets or sets the type of language
        /// </summary>
        public Language LangType { get; set; }

        /// <summary>
        /// Gets or sets the parser.
        /// </summary>
        /// <value>The parser.</value>
        public IParse<Behavior> Parser { get; set; }

        /// <summary>
        /// Gets or sets the resolver.
        /// </summary>
        /// <value>The resolver.</value>
        public IResolve Resolver { get; set; }

        /// <summary>
        /// Gets or sets the settings.
        /// </summary>
        /// <value>The settings.</value>
        public IDictionary<string, object> Settings { get; set; }

        /// <summary>
        /// Convert Statement to Behavior.
        /// </summary>
        /// <param name="statement">The statement.</param>
        /// <param name="rootpath">The root path for current project</param>
        /// <returns>IList of Behavior</returns>
        public IList<Behavior> ConvertToBehavior(string statement, string rootpath)
        {
            return null;
        }

        /// <summary>
        /// Converts to behaviors.
        /// </summary>
        /// <param name="behaviors">The behaviors.</param>
        /// <param name="rootpath">The root path for current project</param>
        /// <returns>return  results</returns>
        public string ConvertFromBehaviors(IList<Behavior> behaviors, string rootpath)
        {
            var sb = new StringBuilder();
            var queue = new List<Behavior>();
            // Holds one counter per application name and the sequence counter under SequenceKey;
            // it is local, so activity and sequence numbers restart at 1 for each conversion.
            var activityCounter = new Dictionary<string, int>();
            // Reorders the list and marks some entries Ignore in place, so it must run before the
            // loop reads statuses.
            PrepareConversion(behaviors);
            // Before the first Run, File behaviors in translation mode fall through to the final
            // else and are written as plain code; after it, they are written as "//-" comment
            // lines when IncludeExecutionCommand is false.
            var isFirstSeq = true;
            foreach(var behavior in behaviors)
            {
                if(behavior.Status == BehaviorStatus.Ignore)
                {
                    continue;
                }
                if(behavior.Verb.StartsWith("Project", StringComparison.InvariantCultureIgnoreCase))
                {
                    // ProjectClose is written only in translation mode; every other Project verb
                    // is written in both modes.
                    if(!IsTranslationMode() && behavior.Verb.Equals("ProjectClose", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    // Strips hyphens from the job name before the template is filled.
                    Validate(behavior);
                    string result = ConvertFromBehavior(behavior);
                    sb.AppendLine(result);
                }
                else if(behavior.Verb.StartsWith("File", StringComparison.OrdinalIgnoreCase) && !IsTranslationMode())
                {
                    continue;
                }
                // remove the extra file behavior when it is translation mode
                else if(behavior.Verb.StartsWith("File", StringComparison.OrdinalIgnoreCase) && !isFirstSeq && !IncludeExecutionCommand())
                {
                    var result = ConvertFromBehavior(behavior);
                    if (!string.IsNullOrWhiteSpace(result))
                    {
                        sb.AppendFormat("//-{0}\r\n", result);
                    }
                }
                else if(behavior.Verb.StartsWith("Run", StringComparison.InvariantCultureIgnoreCase))
                {
                    isFirstSeq = false;
                    // RunCommand returns false when the behavior has no $appName$; the queue is
                    // then kept and its entries wait for the next Run.
                    if(RunCommand(behavior, activityCounter, sb, queue))
                    {
                        queue = new List<Behavior>();
                    }
                }
                else if (_dependBehavior.Contains(behavior.Verb))
                {
                    queue.Add(behavior);
                }
                else
                {
                    var result = ConvertFromBehavior(behavior);
                    sb.AppendLine(result);
                }
                

            }
            // Resets the pile-soil state so the next call starts outside a group.
            _inPileSoil = false;

            // Without a resolver the raw text is returned; JsResolve trims every line and drops
            // empty lines.
            return Resolver == null ? sb.ToString() : Resolver.Resolve(sb.ToString());
        }


        /// <summary>
        /// Split the statment to peice of statement
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns>
        /// return the peice of statement
        /// </returns>
        public IList<string> SplitStatements(string input)
        {
            return null;
        }

        private bool Validate(Behavior behavior)
        {
            // Applies only to ProjectNew* and ProjectCreate* verbs; for example a job name of
            // "my-job-1" becomes "myjob1".
            if (behavior.Verb.StartsWith("ProjectNew", StringComparison.OrdinalIgnoreCase)
                 || behavior.Verb.StartsWith("ProjectCreate", StringComparison.OrdinalIgnoreCase))
            {
                
                string name = behavior.Parameters["$jobName$"];
                behavior.Parameters["$jobName$"] = name.Replace("-", string.Empty);
            }
            return true;
        }

        /// <summary>
        /// Splits the list into segments, each ending at a ProjectClose. Each open/create behavior
        /// is then bubbled to the first slot of its segment. For example, [RunA, FileX,
        /// ProjectOpen, RunB, ProjectClose] becomes [ProjectOpen, RunA, FileX, RunB, ProjectClose],
        /// with RunA marked Ignore. When a segment holds two opens, the later one passes over the
        /// earlier one, so the earlier one is marked Ignore.
        /// </summary>
        private void PrepareConversion(IList<Behavior> behaviors)
        {
            var indexOfProjectClose = IndexOfBehaviors(behaviors, new List<string>(){"ProjectClose"}).ToList();
            var indexOfProjectNew = IndexOfBehaviors(behaviors, _newProjectBehavior).ToArray();
            // Adds the last index as a final segment end, so behaviors after the last ProjectClose
            // still belong to a segment. An empty list adds -1 here and then returns below because
            // it has no opens.
            if (!indexOfProjectClose.Any() || indexOfProjectClose[indexOfProjectClose.Count - 1] != behaviors.Count - 1)
            {
                indexOfProjectClose.Add(behaviors.Count - 1);
            }

            if (!indexOfProjectNew.Any())
                return;

            int index = 0;
            int newProjectIndex = 0;
            do
            {
                // This open lies beyond the current segment's end, so the loop moves to the next
                // segment. The final entry is Count-1, so the index cannot run past the list.
                if (indexOfProjectNew[newProjectIndex] > indexOfProjectClose[index])
                {
                    ++index;
                    continue;
                }
                // A segment starts one past the previous ProjectClose, so each close stays at the
                // end of the segment it belongs to.
                var start = index == 0 ? -1 : indexOfProjectClose[index - 1];

                AdjustProjectBehaviorOrder(behaviors, indexOfProjectNew[newProjectIndex], start + 1, indexOfProjectClose[index]);
                ++newProjectIndex;
            } while (index < indexOfProjectClose.Count() && newProjectIndex < indexOfProjectNew.Count());
        }

        /// <summary>
        /// Moves the element at index left one step at a time until it reaches start. Each non-File
        /// element it passes over is marked Ignore. An index outside [start, end] throws.
        /// </summary>
        private void AdjustProjectBehaviorOrder(IList<Behavior> behaviors, int index, int start, int end)
        {
            if (index > end || index < start)
                throw new IndexOutOfRangeException("The index is out of the boundary.");

            while (index != start)
            {
                Swap(behaviors, index, index - 1);
                // After the swap, behaviors[index] holds the element that was just passed over.
                if (!behaviors[index].Verb.StartsWith("FILE", StringComparison.OrdinalIgnoreCase))
                {
                    behaviors[index].Status = BehaviorStatus.Ignore;
                }
                index--;
            }
        }


        private void Swap(IList<Behavior> behaviors, int left, int right)
        {
            var temp = behaviors[left];
            behaviors[left] = behaviors[right];
            behaviors[right] = temp;
        }

        /// <summary>
        /// Yields matching positions in ascending order, ignoring case. The callers copy the
        /// results with ToList/ToArray before any swapping, so the indices refer to the original
        /// order.
        /// </summary>
        private IEnumerable<int> IndexOfBehaviors(IList<Behavior> behaviors, IList<string> verbs)
        {
            var i = 0;
            while (i < behaviors.Count)
            {
                if (verbs.Contains(behaviors[i].Verb, StringComparer.OrdinalIgnoreCase))
                {
                    yield return i;    
                }
                i++;
            }
        }

        private bool IsTranslationMode()
        {
            // True only when the setting holds a boxed bool set to true; a missing or non-bool
            // value counts as false.
            return Settings.ContainsKey(ConvertModeSettingKey) &&
                Settings[ConvertModeSettingKey] is bool && (bool)Settings[ConvertModeSettingKey];
        }

        private bool IncludeExecutionCommand()
        {
            // Defaults to true: only an explicit boolean false turns execution commands off.
            return !Settings.ContainsKey(IncludeExecutionCommandSetingKey) || !(Settings[IncludeExecutionCommandSetingKey] is bool) || (bool)Settings[IncludeExecutionCommandSetingKey];
        }

        private bool IsPileSoilActivity(Behavior behavior)
        {
            // Matches "PileSoil" anywhere in the verb, ignoring case.
            return behavior.Verb.IndexOf("PileSoil", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private bool RunCommand(
            Behavior behavior, 
            IDictionary<string, int> activityCounter, 
            StringBuilder sb,
            IEnumerable<Behavior> queue)
        {
            if (!behavior.Parameters.ContainsKey("$appName$"))
            {
                return false;
            }

            // management the different moudle to use different sequece
            var sequence = activityCounter.ContainsKey(SequenceKey) ? activityCounter[SequenceKey] : 1;
            // Leaving a pile-soil group stores sequence + 1 for later Runs. The local sequence is
            // not changed, so this Run still uses the current sequence name.
            if (_inPileSoil && !IsPileSoilActivity(behavior))
            {
                _inPileSoil = false;
                activityCounter[SequenceKey] = sequence + 1;
            }

            // adjust the sesam app name, 
            var appName = FormatAppName(behavior.Parameters["$appName$"]);
            behavior.Parameters["$appName$"] = appName;

            // management the counter
            var counter = activityCounter.ContainsKey(appName) ? activityCounter[appName] : 1;
            // create the activity name
            var name = string.Format("{0}Activity{1}", appName, counter);
            // setting the activity parameter for the future behavior
            behavior.Parameters[ActivityParameter] = name;
            // increase the conter
            activityCounter[appName] = counter + 1;
            // create the sequence name
            var sequenceName = string.Empty;
            sequenceName = string.Format("Sequence{0}", sequence);
            
            // The first PileSoil run of a group writes a CompositeActivity named after the current
            // sequence and adds it to this.Activities.
            if (IsPileSoilActivity(behavior) && !_inPileSoil)
            {
                sb.AppendFormat("{0} = new CompositeActivity();\r\n", sequenceName);
                sb.AppendFormat("this.Activities.Add({0});\r\n", sequenceName);
                _inPileSoil = true;
            }

            if(behavior.Parameters.ContainsKey("$inputfile$") && !string.IsNullOrWhiteSpace(behavior.Parameters["$inputfile$"]))
            {
                var inputFile = behavior.Parameters["$inputfile$"];
                // A relative input file such as "model.inp" becomes "_repository" + separator +
                // "model.inp". ConvertFromBehavior then leaves it unchanged because it already
                // starts with "_repository".
                if (!System.IO.Path.IsPathRooted(inputFile))
                {
                    inputFile = "_repository" + System.IO.Path.DirectorySeparatorChar + inputFile;
                    behavior.Parameters["$inputfile$"] = inputFile;
                }
            }

            // Removes the "Run" prefix; for example "RunWadam" gives "Wadam".
            var value = behavior.Verb.Substring(3);
            if (_generalAppName.Contains(value, StringComparer.OrdinalIgnoreCase))
            {
                SetGeneralCommandPath(behavior, value);
            }
            else
            {
                behavior.Parameters["$programPath$"] = string.Empty;
            }
            // update the sequence parameter!
            if(behavior.Parameters.ContainsKey("$sequence$"))
            {
                behavior.Parameters["$sequence$"] = sequenceName;
            }

            // convert to the command script
            var commandScript = ConvertFromBehavior(behavior);

            sb.AppendLine(commandScript);

            // adjust the depend behavior which in the queue
            foreach (var item in queue)
            {
                item.Parameters[ActivityParameter] = name;
                //When the behavior is resultprefix, it neet add it only when the activity is sestra.
                //Because the file behavior has already added the prex in manager.
                if (!(item.Verb.Equals("SetResultPrefix", StringComparison.InvariantCultureIgnoreCase) &&
                    ! item.Parameters[ActivityParameter].StartsWith("Sestra", StringComparison.InvariantCultureIgnoreCase)))
                {
                    var convertedOutput = ConvertFromBehavior(item);
                    sb.AppendLine(convertedOutput);
                } 
            }

            // execution run script.
            if(!string.IsNullOrWhiteSpace(commandScript) 
                && IsTranslationMode() && IncludeExecutionCommand())
            {
                sb.AppendFormat("{0}.Run();\r\n", name);
            }
            // if not include execution, it should report the comment
            else if (!string.IsNullOrWhiteSpace(commandScript)&& !IncludeExecutionCommand() && IsTranslationMode())
            {
                sb.AppendFormat("//-{0}.Run();\r\n", name);
            }

            return true;
        }



        private void SetGeneralCommandPath(Behavior behavior, string appName)
        {
            // set the general command, wadam and prewad, user cannot select a specify version
            var sesamApplicationService = ServiceContainer.Current.Resolve<ISesamApplicationService>();
            var application = sesamApplicationService.GetDefaultApplication(appName);
            if(application != null)
            {
                behavior.Parameters["$programPath$"] = application.ExeFilePath;
            }
            else
            {
                behavior.Parameters["$programPath$"] = string.Empty;
            }
            
        }

        /// <summary>
        /// Starts from the behavior's template for LangType. Every "#key::word#" or
        /// "#key::word::rest#" placeholder for a reference is replaced by the recursively converted
        /// dependent behavior. The file parameters are then normalized, and each parameter key is
        /// replaced by its value.
        /// </summary>
        private string ConvertFromBehavior(Behavior behavior)
        {
            // check and dependency behavior.
            // handle dependency
            var converted = behavior.Output[LangType];
            foreach (var reference in behavior.References)
            {
                var referenceId = string.Format(@"#{0}::(\w+)(::(.*))?#", reference.Key);
                var regex = new Regex(referenceId);
                var matchItems = regex.Matches(converted);
                var type = reference.Value.BehaviorTypes[0];
                // Throws if no registered behavior has the referenced verb.
                var dependBehavior = BehaviorManager.BehaviorDictionary.First(x => x.Verb.Equals(type));
                // copy the paramters which belong to the behavior to the dependent behavior
                foreach(var parameter in behavior.Parameters)
                {
                    // The caller's parameters are copied first; the reference's own parameters are
                    // copied next and override them.
                    AddParameter(dependBehavior, parameter);
                }
                // user can define the different settings. to overwritten the original settings in the dependency
                // so let behavior be the first parameter, overwritten the paramerters in the dependency 
                foreach(var parameter in reference.Value.Parameters)
                {
                    AddParameter(dependBehavior, parameter);
                }
                var result = ConvertFromBehavior(dependBehavior);
                // All matches of the reference are replaced with the same converted text.
                converted = matchItems.OfType<Match>().Aggregate(converted, (current, match) => current.Replace(match.Value, result));
            }

            var keys = behavior.Parameters.Keys;

            for (var i = 0; i < keys.Count; i++)
            {
                var key = keys.ElementAt(i);
                var parameter = behavior.Parameters[key].Trim(new[] { '"', '\'' });
                // Relative path values are rooted under "_repository". "." becomes "_repository",
                // ".\x" becomes "_repository\x", and "x" becomes "_repository\x" (with the
                // platform separator). Surrounding quotes are trimmed first.
                if (_fileParameters.Contains(key) && !System.IO.Path.IsPathRooted(parameter))
                {
                    if (parameter.Equals("."))
                    {
                        behavior.Parameters[key] = "_repository";
                    }
                    else if (parameter.StartsWith("." + System.IO.Path.DirectorySeparatorChar))
                    {
                        behavior.Parameters[key] = "_repository" + parameter.Substring(1);
                    }
                    if (!behavior.Parameters[key].StartsWith("_repository"))
                    {
                        behavior.Parameters[key] = "_repository" + System.IO.Path.DirectorySeparatorChar + parameter;
                    }
                    
                }
            }

            //handle the main behavior
            return behavior.Parameters.Aggregate(converted, (current, parameter) => current.Replace(parameter.Key, parameter.Value.Trim(new[] { '"', '\'' })));
        }

        private void AddParameter(Behavior behavior, KeyValuePair<string, string> parameter)
        {
            // Inserts the parameter or overwrites an existing one, so later calls win.
            if (behavior.Parameters.ContainsKey(parameter.Key))
            {
                behavior.Parameters[parameter.Key] = parameter.Value;
            }
            else
            {
                behavior.Parameters.Add(parameter);
            }
        }

        private string FormatAppName(string input)
        {
            // Matches ignoring case and returns the configured spelling; for example "sestra"
            // returns "Sestra" if that name is configured, otherwise an empty string.
            foreach(var app in _sesamSupportName)
            {
                if(app.Equals(input, StringComparison.InvariantCultureIgnoreCase))
                {
                    return app;
                }
            }
            return string.Empty;
        }
     }  
}
