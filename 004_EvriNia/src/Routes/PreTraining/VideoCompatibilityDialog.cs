/*
 * Asks the user how to handle a route video that does not suit the chosen training mode and maps
 * the clicked button back to an enum value. The message depends on targetAR, and any answer
 * matching no button counts as Cancel.
 */
using EvriNia.Controls;
using EvriNia.Properties;
using Sydenor.Translations;

namespace EvriNia.Routes.PreTraining
{
    public class VideoCompatibilityDialog
    {
        /// <summary>
        /// The member order must match the responses array in ShowDialog, because the clicked
        /// button's index is cast straight to this enum.
        /// </summary>
        public enum VideoCompatibilityDialogResult
        {
            Redownload,
            UseStream,
            Cancel
        }

        private readonly DialogService dialogService;
        private readonly bool targetAR;

        public VideoCompatibilityDialog(DialogService dialogService, bool targetAR)
        {
            this.dialogService = dialogService;
            this.targetAR = targetAR;
        }

        public VideoCompatibilityDialogResult ShowDialog()
        {
            string[] responses = new string[] {
                General.redownloadButton,
                General.streamButton,
                EvriNia.Properties.Resources.btnCancel
            };

            string desiredQualityMsg = this.targetAR ? Sydenor.Translations.Routes.incompatibleVideoArTrainingDialog : Sydenor.Translations.Routes.incompatibleVideoOldTrainingDialog;
            
            string invalidVideoResponse = dialogService.ShowMessageDialog(responses, desiredQualityMsg, Sydenor.Translations.Routes.incompatibleVideoDialogTitle);

            // Buttons are matched by their text, so if two labels were equal, the first one would
            // win.
            for (int i = 0; i < responses.Length; i++)
            {
                if (responses[i] == invalidVideoResponse)
                {
                    return (VideoCompatibilityDialogResult)i;
                }
            }

            return VideoCompatibilityDialogResult.Cancel;
        }
    }
}
