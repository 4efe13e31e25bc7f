/*
 * Holds a KeepDialogResult for an overwrite prompt, starting from the caller's value and raising
 * change notification whenever it is reassigned.
 */
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model;
using GALDALOR.Sesam.Manager.Presentation.Core;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
	public class OverwriteOptionViewModel : ViewModelBase
	{
		public OverwriteOptionViewModel(KeepDialogResult overwriteOption)
		{
			_overwriteOption = overwriteOption;
		}

		private KeepDialogResult _overwriteOption;
		public KeepDialogResult OverwriteOption
		{
			get { return _overwriteOption; }
			set { SetValue(ref _overwriteOption, value,() => OverwriteOption); }
		}
	}
}
