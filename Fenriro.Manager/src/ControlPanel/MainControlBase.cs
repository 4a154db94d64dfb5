using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
namespace Fenriro.Manager.ControlPanel
{
	/// <summary>
	/// Base for control-panel pages. Its members do nothing here, so each page overrides only what
	/// it needs.
	/// </summary>
	public class MainControlBase : UserControl
        {
           private bool unsavedChanges=false;

           /// <summary>
           /// Only stored here; pages set and clear it themselves.
           /// </summary>
           public bool UnsavedChanges
           {
            get
            {
              return unsavedChanges;
            }
            set
            {
              unsavedChanges = value;
            }
           }

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

		public MainControlBase()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

        public virtual void Reload()
        {
        }

        /// <summary>
        /// The register and unregister overrides should be paired, so a page does not keep
        /// receiving controller events after it is removed.
        /// </summary>
        public virtual void RegisterSystemControllerEventHandlers()
        {
        }

        public virtual void UnregisterSystemControllerEventHandlers()
        {
        }

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Designer components are released only on an explicit Dispose, not from the
			// finalizer.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
            }
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			//
			// MainControlBase
			// 
			this.AutoScaleMode = AutoScaleMode.Font;
		}
		#endregion
	}
}
