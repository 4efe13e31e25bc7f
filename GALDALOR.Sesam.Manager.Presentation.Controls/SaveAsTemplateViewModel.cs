/*
 * Edits a copy of a user-defined activity template's fields and checks them before the template is
 * saved into the template folder named in the application preferences. The constructor copies each
 * field from the given template. Setting Name refreshes FullPath and, while
 * IsNewInstanceNameEdited is false, rewrites NewInstanceName as the name plus "Activity". Validate
 * reports empty names and an instance name that breaks the identifier pattern together in one
 * message box. It then asks before replacing an existing file at FullPath, and deletes that file
 * when the user agrees.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using GALDALOR.Commons.ComponentModel;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model;
using GALDALOR.Sesam.Manager.Presentation.Core;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    public class SaveAsTemplateViewModel : ViewModelBase
    {
        /// <summary>
        /// Resolved once in the constructor, so FullPath keeps using the folder that was set when
        /// this instance was created.
        /// </summary>
        private readonly string _templateFolder;

        private string _name;
        private string _version;
        private string _description;
        private string _newInstanceName;
        private string _creationScript;
        private string _preExecuteScript;
        private string _postExecuteScript;

        public SaveAsTemplateViewModel(UserDefinedActivityTemplate template)
        {
            _templateFolder = ServiceContainer.Current.Resolve<IApplicationPreferences>().UserDefinedTemplatePath;

            // Name must be assigned before NewInstanceName: its setter overwrites NewInstanceName,
            // so the template's own value at the later line is the one that remains.
            Name = template.Name;
            Version = template.Version;
            Description = template.Description;
            BaseType = template.BaseType;
            NewInstanceName = template.NewInstanceName;
            CreationScript = template.CreationScript;
            PreExecuteScript = template.PreExecuteScript;
            PostExecuteScript = template.PostExecuteScript;
        }

        public string Name
        {
            get { return _name; }
            set
            {
                // The FullPath notification and the instance-name update run only when SetValue
                // returns true.
                if (SetValue( ref _name, value, () => Name ))
                {
                    RaisePropertyChanged( () => FullPath );
                    if (!IsNewInstanceNameEdited)
                    {
                        // Example: Name "Export" gives "ExportActivity". A null name gives just
                        // "Activity", because string concatenation treats null as empty.
                        NewInstanceName = _name + "Activity";
                    }
                }
            }
        }

        public string FullPath
        {
            // Example: Name "Export" gives "<template folder>\Export.template". A null Name gives
            // a file named ".template".
            get { return Path.Combine( _templateFolder, Name + ".template" ); }
        }

        public string Version
        {
            get { return _version; }
            set { SetValue( ref _version, value, () => Version ); }
        }

        public string Description
        {
            get { return _description; }
            set { SetValue( ref _description, value, () => Description ); }
        }

        public string BaseType
        {
            // Set only from the source template in the constructor.
            get; private set;
        }

        public string NewInstanceName
        {
            get { return _newInstanceName; }
            set { SetValue( ref _newInstanceName, value, () => NewInstanceName ); }
        }

        public string CreationScript
        {
            get { return _creationScript; }
            set { SetValue( ref _creationScript, value, () => CreationScript ); }
        }

        public string PreExecuteScript
        {
            get { return _preExecuteScript; }
            set { SetValue( ref _preExecuteScript, value, () => PreExecuteScript ); }
        }

        public string PostExecuteScript
        {
            get { return _postExecuteScript; }
            set { SetValue( ref _postExecuteScript, value, () => PostExecuteScript ); }
        }

        /// <summary>
        /// Never set in this class. While it is false, every change to Name regenerates
        /// NewInstanceName.
        /// </summary>
        public bool IsNewInstanceNameEdited { get; set; }

        public bool Validate()
        {
            var messageBoxService = ServiceContainer.Current.Resolve<IMessageBoxService>();
            var errors = new List<string>();
            if ( string.IsNullOrWhiteSpace( Name ) )
            {
                errors.Add( "- Name should not be empty." );
            }
            if ( string.IsNullOrWhiteSpace( NewInstanceName ) )
            {
                errors.Add( "- New instance name should not be empty." );
            }
            // The pattern needs a letter or underscore, then at most 29 word characters, so 1 to
            // 30 characters in all. "_a1" passes and "1abc" fails. Null is tested as empty and
            // fails, so a missing name also adds all three pattern messages.
            if ( !Regex.IsMatch( NewInstanceName ?? string.Empty, @"^[_a-zA-Z]\w{0,29}$" ) )
            {
                // All three rules are listed because a single regex mismatch does not say which
                // rule was broken.
                errors.Add( "- New instance name should only contains alphabets, digits and underscores." );
                errors.Add( "- New instance name should not start with digits." );
                errors.Add( "- New instance name's length should not exceed 30." );
            }
            if ( errors.Any() )
            {
                // The errors are joined one per line under the header. Returning here means no
                // file check is made while any name is invalid.
                messageBoxService.Show("Please enter a valid Name and New instance name:\r\n\r\n" + string.Join("\r\n", errors), "Save As Template", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
            if ( File.Exists( FullPath ) )
            {
                var msg = "A template with the same name already exists. Do you want to overwrite it?";
                DialogResult dr = messageBoxService.Show(msg, "Save As Template", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if ( dr == DialogResult.Yes )
                {
                    // The existing template is deleted during validation, so a true result leaves
                    // FullPath free for the caller to write.
                    IOHelper.DeleteFile( FullPath );
                    return true;
                }
                // Any dialog result other than Yes or No falls through to the final return true.
                if (dr == DialogResult.No)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
