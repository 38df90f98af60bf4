using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Sony.RaldaVo.Dialogs;
using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Kernel.Threading;

namespace Sony.RaldaVo.XDCAMExp
{
	/// <summary>
	/// Lists the clips to bring in from discs (full-resolution files for proxies, recaptures) and
	/// which disc each needs. Transfer runs a DiscOrderWorker on the disc in the device, which
	/// fills the orders for that disc and marks them Finished; the dialog stays open until every
	/// order is finished or the user closes it, so discs can be changed in between.
	/// </summary>
	public class UIDiscOrder : Form
	{
		private Controller m_controller;
		private List<DiscOrder> m_orders;
		private ResourceFactory m_rf;
		private ListView listViewOrders;
		private Label labelInstructions;
		private Label labelDevice;
		private System.Windows.Forms.Button btnDevice;
		private System.Windows.Forms.Button btnTransfer;
		private System.Windows.Forms.Button btnClose;
		private HashSet<DiscOrder> m_regionsUpdated = new HashSet<DiscOrder>();

		public UIDiscOrder(Controller c, List<DiscOrder> orders)
		{
			m_controller = c;
			m_orders = orders;
			m_rf = ResourceFactory.GetInstance();
			InitializeComponent();
			FillOrderList();
		}

		/// <summary>Orders still waiting for their disc.</summary>
		public int UnfinishedCount
		{
			get
			{
				int n = 0;
				foreach (DiscOrder o in m_orders)
					if (!o.Finished) n++;
				return n;
			}
		}

		private void InitializeComponent()
		{
			labelInstructions = new Label();
			labelInstructions.Location = new Point(8, 8);
			labelInstructions.Size = new Size(464, 32);
			labelInstructions.Text = m_rf.GetString("discOrderInstructions");

			listViewOrders = new ListView();
			listViewOrders.View = View.Details;
			listViewOrders.FullRowSelect = true;
			listViewOrders.Location = new Point(8, 44);
			listViewOrders.Size = new Size(464, 160);
			listViewOrders.Columns.Add(m_rf.GetString("discOrderColumnDisc"), 120);
			listViewOrders.Columns.Add(m_rf.GetString("discOrderColumnClip"), 200);
			listViewOrders.Columns.Add(m_rf.GetString("discOrderColumnStatus"), 120);

			labelDevice = new Label();
			labelDevice.Location = new Point(8, 214);
			labelDevice.Size = new Size(370, 20);
			labelDevice.AutoEllipsis = true;
			labelDevice.Text = m_controller.UIState.DeviceSettings.DisplayString;

			btnDevice = new System.Windows.Forms.Button();
			btnDevice.Location = new Point(392, 210);
			btnDevice.Size = new Size(80, 23);
			btnDevice.Text = m_rf.GetString("deviceButton");
			btnDevice.Click += new EventHandler(btnDevice_Click);

			btnTransfer = new System.Windows.Forms.Button();
			btnTransfer.Location = new Point(306, 244);
			btnTransfer.Size = new Size(80, 23);
			btnTransfer.Text = m_rf.GetString("transferButton");
			btnTransfer.Click += new EventHandler(btnTransfer_Click);

			btnClose = new System.Windows.Forms.Button();
			btnClose.Location = new Point(392, 244);
			btnClose.Size = new Size(80, 23);
			btnClose.Text = m_rf.GetString("closeButton");
			btnClose.DialogResult = DialogResult.Cancel;

			Text = m_rf.GetString("discOrderTitle");
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(480, 276);
			AcceptButton = btnTransfer;
			CancelButton = btnClose;
			Controls.AddRange(new Control[] { labelInstructions, listViewOrders, labelDevice, btnDevice, btnTransfer, btnClose });
			UpdateControls();
		}

		private void FillOrderList()
		{
			listViewOrders.BeginUpdate();
			listViewOrders.Items.Clear();
			foreach (DiscOrder order in m_orders)
			{
				ListViewItem lvi = new ListViewItem(order.DiscName.Length > 0 ? order.DiscName : order.DiscID);
				lvi.SubItems.Add(order.SourceClipBaseFileName);
				lvi.SubItems.Add(m_rf.GetString(order.Finished ? "discOrderStatusDone" : "discOrderStatusWaiting"));
				lvi.Tag = order;
				listViewOrders.Items.Add(lvi);
			}
			listViewOrders.EndUpdate();
		}

		private void UpdateControls()
		{
			btnTransfer.Enabled = m_controller.UIState.DeviceSettings.IsValid
				&& m_controller.UIState.CaptureFolders.ActiveFolder != null
				&& UnfinishedCount > 0;
		}

		private void btnDevice_Click(object sender, EventArgs e)
		{
			using (UIXDCAMDevice xdev = new UIXDCAMDevice(m_controller))
			{
				xdev.DeviceSettings = m_controller.UIState.DeviceSettings;
				if (xdev.ShowDialog(this) == DialogResult.OK)
				{
					m_controller.UIState.DeviceSettings = xdev.DeviceSettings;
					labelDevice.Text = m_controller.UIState.DeviceSettings.DisplayString;
				}
			}
			UpdateControls();
		}

		/// <summary>
		/// Fills the orders for the disc now in the device. Clips land in the capture folder under
		/// the disc's ID unless the order already names its destination.
		/// </summary>
		private void btnTransfer_Click(object sender, EventArgs e)
		{
			string captureFolder = m_controller.UIState.CaptureFolders.ActiveFolder.ToString();
			FileSystemUtils.CreateDirectoryIfNeeded(captureFolder);
			DiscOrderWorker worker = new DiscOrderWorker(m_controller, m_controller.UIState.DeviceSettings, captureFolder, m_orders);

			using (GenericProgress progress = new GenericProgress(worker, m_rf.GetString("discOrderProgress"), m_rf.GetString("transferDialogCancel")))
			{
				worker.Start(this, null);
				progress.ShowDialog(this);
			}
			worker.WaitUntilDone();

			WorkerCompleteEventArgs result = worker.CompleteEventArgs;
			if (result != null && result.WorkerException != null)
			{
				string msg;
				if (result.WorkerException is NoConnectException)
					msg = m_rf.GetString("ftpNoConnectWithAddressArg", m_controller.UIState.DeviceSettings.IpAddress);
				else
					msg = m_rf.GetString("discOrderFailed", result.WorkerException.Message);
				MessageBoxCustom.Show(this, msg, m_rf.GetString("msgBoxTitle"), MessageBoxCustomButtons.OK, MessageBoxCustomIcon.Warning);
			}

			// A finished order for a region the project uses points that region at the new file.
			foreach (DiscOrder order in m_orders)
			{
				if (order.Finished && order.UsedRegionIndex >= 0 && !m_regionsUpdated.Contains(order))
				{
					m_controller.GeneralHost.UpdateUsedRegion(order.MediaID, order.UsedRegionIndex, order.StartFrameIndex, order.FrameCount, order.DestClipFullPath);
					m_regionsUpdated.Add(order);
				}
			}

			FillOrderList();
			UpdateControls();
			if (UnfinishedCount == 0)
			{
				DialogResult = DialogResult.OK;
			}
		}
	}
}
