namespace Sony.Vegas {
	internal class PublicKeys {
		public PublicKeys() { }
		/// <summary>
		/// A static, mutable array shared by all instances. Each inner array holds one blob.
		/// </summary>
		public static byte[][] publicKeys = new byte[][] { 
				new byte[] { /* RSA public key blob */ },
				new byte[] { /* RSA public key blob */ },
				new byte[] { /* RSA public key blob */ }
				};
	}
}
