/*
 * Supplies the help search with one list of documents: those the application service reports for
 * the installed applications, followed by the additional documents kept in the user's options.
 */
using System.Collections.Generic;
using System.Linq;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model;
using GALDALOR.Sesam.Manager.Presentation.Core;

namespace GALDALOR.Sesam.Manager.Win
{
    /// <summary>
    /// The documents that the help search box finds: the installed applications' documents and the user's own.
    /// </summary>
    public class HelpViewModel : ViewModelBase
    {
        private readonly ISesamApplicationService _sesamApplicationService;
        private readonly IOptionsService _optionsService;

        public HelpViewModel(ISesamApplicationService sesamApplicationService, IOptionsService optionsService)
        {
            _sesamApplicationService = sesamApplicationService;
            _optionsService = optionsService;
        }

        public IEnumerable<UserDocument> Documents
        {
            // Built anew on every read, because the options are retrieved each time, so a change
            // to the additional documents shows without a new view model; Cast throws if an
            // application document is not a UserDocument.
            get { return _sesamApplicationService.ApplicationDocuments.Cast<UserDocument>().Concat(_optionsService.Retrieve().AdditionalDocuments); }
        }
    }
}
