namespace GALDALOR.Sesam.Manager.Common
{
   using System;

   /// <summary>
   /// 弹窗消息的 显示
   /// </summary>
   public class DialogHelper
   {
      /// <summary>
      /// 初始化实例
      /// </summary>
      private static readonly DialogHelper _instance = new DialogHelper();

      /// <summary>
      /// Initializes a new instance of the <see cref="DialogHelper"/> class.
      /// </summary>
      private DialogHelper()
      {
      }

      /// <summary>
      /// Gets Instance.
      /// </summary>
      public static DialogHelper Instance
      {
         // There is one shared instance, so delegates assigned on it apply to every caller in the
         // process.
         get { return _instance; }
      }

      /// <summary>
      /// Gets or sets OverwriteKeepDialog.
      /// </summary>
      public ShowOverwriteKeepDialog OverwriteKeepDialog { get; set; }

      /// <summary>
      /// Gets or sets ShowProgressBar.
      /// </summary>
      public ShowProgressBar ShowProgressBar { get; set; }

      /// <summary>
      /// Gets or sets HideProgressBar.
      /// </summary>
      public HideProgressBar HideProgressBar { get; set; }

      /// <summary>
      /// Gets or sets UpdateProgressBar.
      /// </summary>
      public UpdateProgressBar UpdateProgressBar { get; set; }

      /// <summary>
      /// The ShowOverwriteKeepDialog.
      /// </summary>
      /// <param name="directory">
      /// The directory.
      /// </param>
      /// <param name="fileName">
      /// The file name.
      /// </param>
      /// <param name="newFile">
      /// The new file.
      /// </param>
      /// <returns>
      /// The <see cref="KeepDialogResult"/>.
      /// </returns>
      public KeepDialogResult ShowOverwriteKeepDialog(string directory, string fileName, string newFile)
      {
         // Each method here throws if its delegate was never assigned. The UI layer must set all
         // four before any of them is used.
         if (this.OverwriteKeepDialog == null)
         {
            throw new Exception("Please set the OverwriteKeepDialog before call ShowOverwriteKeepDialog.");
         }

         // The result comes straight from the assigned delegate; this class supplies no default
         // choice.
         return this.OverwriteKeepDialog(directory, fileName, newFile);
      }

      /// <summary>
      /// The ShowProgress.
      /// </summary>
      /// <param name="message">
      /// The message.
      /// </param>
      public void ShowProgress(string message)
      {
         if (this.ShowProgressBar == null)
         {
            throw new Exception("Please set the ShowProgressBar before call ShowProgress.");
         }

         // The delegates are plain settable properties. A later assignment replaces the earlier
         // one for all callers.
         this.ShowProgressBar(message);
      }

      /// <summary>
      /// The HideProgress.
      /// </summary>
      public void HideProgress()
      {
         if (this.HideProgressBar == null)
         {
            throw new Exception("Please set the HideProgressBar before call HideProgress.");
         }

         this.HideProgressBar();
      }

      /// <summary>
      /// The UpdateProgress.
      /// </summary>
      /// <param name="message">
      /// The message.
      /// </param>
      public void UpdateProgress(string message)
      {
         if (this.UpdateProgressBar == null)
         {
            throw new Exception("Please set the UpdateProgressBar before call UpdateProgress.");
         }

         this.UpdateProgressBar(message);
      }
   }
}
