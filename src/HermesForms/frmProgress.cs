/*
 * Shows a progress bar with a main text and an optional warning line; callers move the bar through
 * SetProgressValue.
 */
using ORDERMAN.OmanDRV.Hermes;
using ORDERMAN.OmanDRV.Hermes.Forms;

namespace KassePelrivexOrdermanSol.HermesForms
{
    internal class frmProgress : Form
    {
        private string _text;
        private string _text2;
        private ProgressBar progressbar;
        private Label Label57;
        private Label lblWarning;

        public frmProgress(IHermesDevice device, string text, string text2)
            : base(device)
        {
            _text = text;
            _text2 = text2;
        }

        /// <summary>
        /// This constructor leaves the warning label empty.
        /// </summary>
        public frmProgress(IHermesDevice device, string text)
            : base(device)
        {
            _text = text;
            _text2 = string.Empty;
        }

        protected override void OnLoad()
        {
            this.progressbar.Value = 0;
            this.Label57.Text = _text;
            this.lblWarning.Text = _text2;
        }

        public void SetProgressValue(int value)
        {
            // Values above 100 are clamped to 100, while values below zero are passed on
            // unchanged.
            if (value >= 100) value = 100;

            this.progressbar.Value = value;
        }

        protected override string GetResourceFormName()
        {
            return "frmProgress";
        }
    }
}
