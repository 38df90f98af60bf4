/*
 * Defines the outcome of a partial file transfer and the shape of a progress callback.
 */
using Sony.RaldaVo.ExternalVideoDevice;

namespace Sony.RaldaVo.XDCAMExp
{
	public enum PartialFileTransferResult
	{
		Success = 0,
		SuccessWithRegionAdjustment = 1,
	}

	public delegate bool TransferProgressCallback(IFileTransferMgr mgr, TransferProgressEventArgs e);
}
