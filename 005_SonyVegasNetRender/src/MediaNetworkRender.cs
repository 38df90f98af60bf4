using System;
using System.Text;

namespace Sony.Vegas.NetRender
{
	/// <summary>
	/// What a temp project for a network render keeps about each media: whether the render needs it
	/// and the universal (network) path other machines open it by. Both are kept in the media's
	/// custom data, so they are saved with the temp project.
	/// </summary>
	public static class MediaNetworkRender
	{
		public static readonly Guid UniversalPathDataID = new Guid("7c0a51e2-5d3f-4b8e-9a61-2f4d8c3b1e07");
		public static readonly Guid NeededForNetworkRenderDataID = new Guid("0e9b6d34-8a27-4c15-b3f0-6a1e5d2c9f48");

		extension(Media media)
		{
			public void SetUniversalPath(string universalPath)
			{
				media.CustomData.SetBytes(UniversalPathDataID, Encoding.UTF8.GetBytes(universalPath));
			}

			public bool IsNeededForNetworkRender
			{
				get
				{
					byte[] data = media.CustomData.GetBytes(NeededForNetworkRenderDataID);
					return null != data && 0 < data.Length && 0 != data[0];
				}
				set { media.CustomData.SetBytes(NeededForNetworkRenderDataID, new byte[] { (byte)(value ? 1 : 0) }); }
			}
		}
	}
}
