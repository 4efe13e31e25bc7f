/*
 * Builds the Quick Start tab from a fixed, ordered catalog of application descriptions. The
 * constructor first fills _applicationDescriptions and then turns each entry, in the same order,
 * into an item of ApplicationList. A separator entry becomes a plain StartupViewModel. Every other
 * entry becomes an ApplicationStartupViewModel, which receives services resolved through the
 * container facade. Refresh passes on to each item in ApplicationList.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

using GALDALOR.Commons.ComponentModel;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model;
using GALDALOR.Sesam.Manager.Presentation.Core;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    public sealed class QuickStartPageViewModel : DocumentViewModel
    {
        #region Fields

        /// <summary>
        /// Filled once by InitializeApplicationDescriptions in the constructor and read only by the
        /// constructor's loop; the order of the Add calls sets the order of ApplicationList.
        /// </summary>
        private readonly IList<ApplicationDescription> _applicationDescriptions =
            new List<ApplicationDescription>();

        /// <summary>
        /// Receives one item per description in the constructor; no shown code adds to it or
        /// removes from it afterwards.
        /// </summary>
        private readonly ObservableCollection<StartupViewModel> _applicationList =
            new ObservableCollection<StartupViewModel>();

        #endregion

        #region Constructors

        /// <summary>
        /// The facade is used only here. The five services are resolved again through TryResolve
        /// for each non-separator entry, not once for the whole page.
        /// </summary>
        public QuickStartPageViewModel(IContainerFacade containerFacade, IEventAggregator eventAggregator)
            : base(eventAggregator)
        {
            Title = "Quick Start";

            // This has to come before the loop, which reads the descriptions it adds; otherwise
            // ApplicationList would stay empty.
            InitializeApplicationDescriptions();

            foreach (var description in _applicationDescriptions)
            {
                // IsSeperator decides the item type. A separator gets a StartupViewModel with no
                // description and no services; every other entry gets an
                // ApplicationStartupViewModel built from its description.
                _applicationList.Add(description.IsSeperator
                    ? new StartupViewModel()
                    : new ApplicationStartupViewModel(description,
                                                      containerFacade.TryResolve<ISesamApplicationService>(),
                                                      containerFacade.TryResolve<IOptionsService>(),
                                                      containerFacade.TryResolve<GALDALOR.BRIX.Explorer.IModalDialogs>(),
                                                      containerFacade.TryResolve<IFolderDialogService>(),
                                                      containerFacade.TryResolve<IMessageBoxService>()));
            }
        }

        #endregion

        #region Overridden members

        #region Properties

        /// <summary>
        /// A constant Uid rather than one derived from data, so every instance of this page reports
        /// the same identifier.
        /// </summary>
        public override string Uid
        {
            get { return "quickStartPage"; }
        }

        #endregion

        #endregion

        #region Properties

        public ObservableCollection<StartupViewModel> ApplicationList
        {
            get { return _applicationList; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Calls Refresh on every item in the list, separators included, since they are
        /// StartupViewModel instances too.
        /// </summary>
        public void Refresh()
        {
            foreach (StartupViewModel applicationViewModel in ApplicationList)
            {
                applicationViewModel.Refresh();
            }
        }

        /// <summary>
        /// Adds 19 entries: five application entries, one separator, then thirteen more application
        /// entries. ImageSource paths point into one assembly and ExpandImageSource paths into
        /// another, both in WPF "/Assembly;component/path" resource form.
        /// </summary>
        private void InitializeApplicationDescriptions()
        {
            _applicationDescriptions.Add(new ApplicationDescription
            {
                Name = "GeniE",
                ImageSource = "/GALDALOR.Sesam.Manager.Win;component/Images/Sesam_G_32.png",
                ExpandImageSource = "/GALDALOR.Sesam.Manager.Presentation.Controls;component/Images/GenieExpand.png",
                ShortDescription = "Modelling, designing and analysing offshore and maritime structures made of beams and plates",
                ExpandDescription = "GeniE is a tool for designing and analyzing offshore and maritime structures made of beams and plates. Modelling, analysis and results processing are performed in the same graphical user interface. The use of concept technology makes GeniE highly efficient for integrating stability, loading, strength assessment and CAD exchange. All data are persistent enabling the engineers to do efficient iterative re-design of a structure."
            });
            // This entry and the one before it each use their own ImageSource file; from the
            // fourth entry on, every entry shares one ImageSource path.
            _applicationDescriptions.Add(new ApplicationDescription
            {
                Name = "HydroD",
                ImageSource = "/GALDALOR.Sesam.Manager.Win;component/Images/Sesam_H_32.png",
                ExpandImageSource = "/GALDALOR.Sesam.Manager.Presentation.Controls;component/Images/HydroDExpand.png",
                ShortDescription = "Hydrostatic and hydrodynamic analysis of offshore and maritime structures of any shape",
                ExpandDescription =
                    "HydroD is a tool for hydrostatic and hydrodynamic analysis. By integrating these tasks significant cost savings may be achieved in the engineering phase since the same panel model may be used for several analysis tasks. HydroD will perform compliance checks against statutory rules for stability including the importance of integrity of the deck tanks. Floating positions may be determined as a result of actual mass and buoyancy or from an automatic compartment filling to satisfy specified position."
            });
            _applicationDescriptions.Add(new ApplicationDescription
            {
                Name = "DeepC",
                ImageSource = "/GALDALOR.Sesam.Manager.Win;component/Images/Sesam_D_32.png",
                ExpandImageSource = "/GALDALOR.Sesam.Manager.Presentation.Controls;component/Images/DeepCExpand.png",
                ShortDescription = "Coupled analysis of floater systems and riser/umbilical design",
                ExpandDescription =
                    "DeepC is a tool for mooring and riser design as well marine operations of offshore floating structures. It will perform mooring analysis separately or when including the coupled effects from risers and vessels. Furthermore, DeepC may be used for riser design where the risers are analyzed separately or when considering coupling effects. Marine operations may be simulated in the time domain for a study of motions and station keeping of multibody systems."
            });
            // The first entry to use the ImageSource path that all later application entries
            // repeat.
            _applicationDescriptions.Add(new ApplicationDescription
            {
                Name = "Sima",
                ImageSource = "/GALDALOR.Sesam.Manager.Win;component/Images/Sesam_M_32.png",
                ExpandImageSource = "/GALDALOR.Sesam.Manager.Presentation.Controls;component/Images/SimaExpand.png",
                ShortDescription = "Modelling and analysis of marine operations",
                ExpandDescription = "Sima is a tool that lets you visually model, simulate, test and evaluate marine operations in time domain. Some examples of operations are:  transportation, installation and lifting of fixed and floating structures, subsea equipment and SURF structures such as templates, flexible risers, umbilicals and pipelines. There is an integrated postprocessor and 3D visualization of the results."
            });
            // One of only two entries that set DisplayName: Name holds the text without a space,
            // and DisplayName holds the spaced form. Its expanded image is a .gif where the
            // earlier entries use .png.
            _applicationDescriptions.Add(new ApplicationDescription
            {
                Name = "FatigueManager",
                DisplayName = "Fatigue Manager",
                ImageSource = "/GALDALOR.Sesam.Manager.Win;component/Images/Sesam_M_32.png",
                ExpandImageSource = "/GALDALOR.Sesam.Manager.Presentation.Controls;component/Images/FatigueManagerExpand.gif",
                ShortDescription = "Fatigue analysis of offshore structures in time domain",
                ExpandDescription =
                    "The Fatigue Manager supports fatigue analysis in time domain where the combined effects from wind loads and wave loads can be included. Many different environments can be included in the analysis and the program will report both the accumulated fatigue damage and the damage from each environmental condition."
            });
            // The separator sets only IsSeperator. It splits the five entries above from the
            // thirteen below and becomes a plain StartupViewModel in ApplicationList.
            _applicationDescriptions.Add(new ApplicationDescription
            {
                IsSeperator = true
            });
            // The first entry after the separator. Like most entries below it, its expanded image
            // is a .gif resource from the Controls assembly.
            _applicationDescriptions.Add(new ApplicationDescription
            {
                Name = "Cutres",
                ImageSource = "/GALDALOR.Sesam.Manager.Win;component/Images/Sesam_M_32.png",
                ExpandImageSource = "/GALDALOR.Sesam.Manager.Presentation.Controls;component/Images/CutresExpand.gif",
                ShortDescription = "Verification of sectional forces obtained from structural analysis",
                ExpandDescription = "Cutres is an interactive postprocessor for presenting forces and stress distribution in user-defined cross sections (cuts) through FE models."
            });
            // One of the few entries below the separator whose expanded image is a .png rather
            // than a .gif.
            _applicationDescriptions.Add(new ApplicationDescription
            {
                Name = "Framework",
                ImageSource = "/GALDALOR.Sesam.Manager.Win;component/Images/Sesam_M_32.png",
                ExpandImageSource = "/GALDALOR.Sesam.Manager.Presentation.Controls;component/Images/FrameworkExpand.png",
                ShortDescription = "Fatigue and earthquake analysis of frame structures",
                ExpandDescription = "Framework is an interactive postprocessor for code checking, fatigue and earthquake analysis of frame models. All phases throughout the life cycle of the structures are covered: from initial design to re-qualification."
            });
            // Its ExpandDescription contains a typographic apostrophe, not an ASCII one, so the
            // text depends on the source file's encoding.
            _applicationDescriptions.Add(new ApplicationDescription
            {
                Name = "Mimosa",
                ImageSource = "/GALDALOR.Sesam.Manager.Win;component/Images/Sesam_M_32.png",
                ExpandImageSource = "/GALDALOR.Sesam.Manager.Presentation.Controls;component/Images/MimosaExpand.gif",
                ShortDescription = "Mooring analysis in frequency domain",
                ExpandDescription = "Mimosa offers a variety of options such as calculation of the vessel’s wave-frequency and low-frequency motions and mooring line tensions. Mimosa is up-to-date with respect to all calculations required by the Norwegian Maritime Directorate and the American Petroleum Institute for approval of positioning systems."
            });
            // The second entry that sets DisplayName. Name drops the hyphen that DisplayName and
            // the expanded image file name keep.
            _applicationDescriptions.Add(new ApplicationDescription
            {
                Name = "PatranPre",
                DisplayName = "Patran-Pre",
                ImageSource = "/GALDALOR.Sesam.Manager.Win;component/Images/Sesam_M_32.png",
                ExpandImageSource = "/GALDALOR.Sesam.Manager.Presentation.Controls;component/Images/Patran-PreExpand.gif",
                ShortDescription = "General FE modelling including beam, shell and solid elements",
                ExpandDescription = "Patran-Pre is customised for a seamless integration with the Sesam modelling, analysis, and results program modules."
            });
           // This Add and the ones after it are indented one column less than the others; the code
           // is unchanged by that.
           _applicationDescriptions.Add(new ApplicationDescription
            {
                Name = "Platework",
                ImageSource = "/GALDALOR.Sesam.Manager.Win;component/Images/Sesam_M_32.png",
                ExpandImageSource = "/GALDALOR.Sesam.Manager.Presentation.Controls;component/Images/PlateworkExpand.gif",
                ShortDescription = "Stiffened steel plate design",
                ExpandDescription = "An interactive program for code checking of plane stiffened steel plate structures based on results from FE analysis. Platework has features for manual input of code check data and extensive automatic features for extraction of such data from FE analysis."
            });
           // Its expanded image is a .png; the entry after it shares the start of this Name but is
           // a separate description.
           _applicationDescriptions.Add(new ApplicationDescription
            {
                Name = "Postresp",
                ImageSource = "/GALDALOR.Sesam.Manager.Win;component/Images/Sesam_M_32.png",
                ExpandImageSource = "/GALDALOR.Sesam.Manager.Presentation.Controls;component/Images/PostrespExpand.png",
                ShortDescription = "Statistical postprocessing and presentation of frequency domain results",
                ExpandDescription = "Postresp will do statistical post processing in frequency domain of general responses given as transfer functions."
            });
           // The first of three entries whose ExpandImageSource is string.Empty instead of a
           // resource path.
           _applicationDescriptions.Add(new ApplicationDescription
            {
                Name = "Postresp_time",
                ImageSource = "/GALDALOR.Sesam.Manager.Win;component/Images/Sesam_M_32.png",
                ExpandImageSource = string.Empty,
                ShortDescription = "Statistical postprocessing of time domain results",
                ExpandDescription = "Postresp_time provides time domain statistical analysis. The time series can be from a Sestra FE analysis or given as an ASCII table."
            });
           // Also sets ExpandImageSource to string.Empty, like the entry before it.
           _applicationDescriptions.Add(new ApplicationDescription
            {
                Name = "Prepost",
                ImageSource = "/GALDALOR.Sesam.Manager.Win;component/Images/Sesam_M_32.png",
                ExpandImageSource = string.Empty,
                ShortDescription = "Data conversion and result file manipulation",
                ExpandDescription = "Prepost is a utility program for handling result files (R-files). It has tools for merging of files or conversion between different formats. You can also extract results for selected elements and points. Prepost also contains modules for importing Sacs, Ansys or Nastran models into Sesam."
            });
           // Back to a .gif expanded image from the Controls assembly after the two entries with
           // an empty ExpandImageSource.
           _applicationDescriptions.Add(new ApplicationDescription
            {
                Name = "Presel",
                ImageSource = "/GALDALOR.Sesam.Manager.Win;component/Images/Sesam_M_32.png",
                ExpandImageSource = "/GALDALOR.Sesam.Manager.Presentation.Controls;component/Images/PreselExpand.gif",
                ShortDescription = "Assembling superelement model",
                ExpandDescription = "Presel efficiently assembles the superelements created by the Sesam preprocessors to form a complete model of a structure."
            });
           // A .gif expanded image like the entries around it; no DisplayName, so only Name is set
           // for its label text.
           _applicationDescriptions.Add(new ApplicationDescription
            {
                Name = "Stofat",
                ImageSource = "/GALDALOR.Sesam.Manager.Win;component/Images/Sesam_M_32.png",
                ExpandImageSource = "/GALDALOR.Sesam.Manager.Presentation.Controls;component/Images/StofatExpand.gif",
                ShortDescription = "Fatigue analysis of plate and shell structures",
                ExpandDescription = "Fatigue design of welded plates and shells for wave fatigue loading. Avoid local structural failure due to repeated environmental loads."
            });
           // Same field pattern as the entries above: shared ImageSource, a .gif expanded image,
           // and both descriptions filled in.
           _applicationDescriptions.Add(new ApplicationDescription
            {
                Name = "Usfos",
                ImageSource = "/GALDALOR.Sesam.Manager.Win;component/Images/Sesam_M_32.png",
                ExpandImageSource = "/GALDALOR.Sesam.Manager.Presentation.Controls;component/Images/UsfosExpand.gif",
                ShortDescription = "Progressive collapse analysis of frame structures",
                ExpandDescription = "Usfos is a non-linear analysis tool for predicting both the resistance of structures subjected to accidental loads and the residual strength of damaged structures after such loads."
            });
           // The last entry with a resource path for ExpandImageSource.
           _applicationDescriptions.Add(new ApplicationDescription
            {
                Name = "Xtract",
                ImageSource = "/GALDALOR.Sesam.Manager.Win;component/Images/Sesam_M_32.png",
                ExpandImageSource = "/GALDALOR.Sesam.Manager.Presentation.Controls;component/Images/XtractExpand.gif",
                ShortDescription = "Postprocessing, visualization and animation tool",
                ExpandDescription = "A high-performance general purpose model and results visualization program. Xtract is the ideal tool for displaying, animating and presenting the results of your hydrodynamic and static/dynamic structural analyses."
            });
            // The last entry, and the only one with both ExpandImageSource and ExpandDescription
            // empty; only Name, ImageSource and ShortDescription carry text.
            _applicationDescriptions.Add(new ApplicationDescription
            {
                Name = "Waloco",
                ImageSource = "/GALDALOR.Sesam.Manager.Win;component/Images/Sesam_M_32.png",
                ExpandImageSource = string.Empty,
                ShortDescription = "Loads file manipulation",
                ExpandDescription = ""
            });
        }

        #endregion
    }
}
