#region Imports

using System;
using System.Data;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Drawing;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;

#endregion

namespace SymeLor.GeoMarketing.Backend {
	#region Project

	/// <summary>Stellt ein Projekt im Backend dar.</summary>
	public partial class Project : IProject, IDisposable, IMetadataOwner, IEventSource {
		#region Work with blocks in drawmanager

		/// <summary>Fügt ein geografisches Segment in den DrawManager ein.</summary>
		/// <param name="drawManager">Der DrawManager.</param>
		/// <param name="blockAddress">Adresse des Blocks.</param>
		/// <param name="offset">Offset.</param>
		/// <param name="pointCount">Anzahl Koordinatenpaare.</param>
		/// <param name="forward">Richtung.</param>
		/// <param name="simplified">Flag, ob das Segment vereinfacht werden soll.</param>
		/// <param name="ownerKey">Passwort.</param>
		/// <param name="dmBuffer">Buffer.</param>
		public void AddGeoSegment(DrawManager drawManager, long blockAddress, long offset, int pointCount,
														  bool forward, bool simplified, string ownerKey, DrawManagerBuffer dmBuffer) {
			// Each point takes 8 bytes, so 100 points are checked as 800 bytes from offset. The 8L
			// literal makes the product long, so a large pointCount cannot overflow int. The check
			// must come before the draw call, which reads at the absolute address blockAddress +
			// offset.
			TestAccess(blockAddress, offset, 8L * pointCount, ownerKey, false);
			drawManager.AddGeoSegment(_projectID, blockAddress + offset, pointCount, forward, simplified, dmBuffer);
		}

		/// <summary>Testet, ob ein Geosegment innerhalb der Zeichenbereichs liegt.</summary>
		/// <param name="drawManager">Der DrawManager.</param>
		/// <param name="blockAddress">Adresse des Blocks.</param>
		/// <param name="offset">Offset.</param>
		/// <param name="pointCount">Anzahl der Punkte (= Koordinatenpaare).</param>
		/// <param name="simplified">Flag, ob vereinfacht werden soll.</param>
		/// <param name="ownerKey">Passwort.</param>
		/// <param name="dmBuffer">Buffer.</param>
		/// <returns>True, falls das Segment innerhalb des Zeichenbereichs liegt.</returns>
		public bool GeoSegmentInsideRegion(DrawManager drawManager, long blockAddress, long offset, int pointCount,
																			 bool simplified, string ownerKey, DrawManagerBuffer dmBuffer) {
			// Same 8-bytes-per-point range check as in AddGeoSegment, done before the region test
			// reads the data.
			TestAccess(blockAddress, offset, 8L * pointCount, ownerKey, false);
			return drawManager.GeoSegmentInsideRegion(_projectID, blockAddress + offset, pointCount, simplified, dmBuffer);
		}

		/// <summary>Testet, ob ein Geosegment innerhalb der Zeichenbereichs liegt.</summary>
		/// <param name="drawManager">Der DrawManager.</param>
		/// <param name="blockAddress">Adresse des Blocks.</param>
		/// <param name="offset">Offset.</param>
		/// <param name="pointCount">Anzahl der Punkte (= Koordinatenpaare).</param>
		/// <param name="simplified">Flag, ob vereinfacht werden soll.</param>
		/// <param name="pixelOffset">Pixel-Offset</param>
		/// <param name="ownerKey">Passwort.</param>
		/// <param name="dmBuffer">Buffer.</param>
		/// <returns>True, falls das Segment innerhalb des Zeichenbereichs liegt.</returns>
		public bool GeoSegmentInsideRegion(DrawManager drawManager, long blockAddress, long offset, int pointCount,
																			 bool simplified, SizeF pixelOffset, string ownerKey, DrawManagerBuffer dmBuffer) {
			// Same range check. The pixel offset only shifts the region test and does not change
			// the bytes read.
			TestAccess(blockAddress, offset, 8L * pointCount, ownerKey, false);
			return drawManager.GeoSegmentInsideRegion(_projectID, blockAddress + offset, pointCount, simplified, pixelOffset, dmBuffer);
		}

		#endregion // Work with blocks in drawmanager

		#region CreateProjectStructureDescription

		/// <summary>Erzeugt den base64-kodierten verschlüsselte STA (als XML-Dokument mit Struktur-Daten).</summary>
		public string CreateProjectStructureDescription() {
			#region load rsa key
			RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider();
			using (Stream xmlXrm = Assembly.GetExecutingAssembly().GetManifestResourceStream("SymeLor.GeoMarketing.Backend.STAEncryptionKey.xml"))
			using (StreamReader xmlReader = new StreamReader(xmlXrm)) {
				string rsaXmlData = xmlReader.ReadToEnd();
				rsaProvider.FromXmlString(rsaXmlData);
			}
			#endregion
			#region create tables
			DataSet resultDataSet = CreateStaDataSet();
			#endregion
			#region encrypt tables
			byte[] encryptedByteArray;
			using (MemoryStream resultStream = new MemoryStream()) {
				#region writeStreamHeader
				RijndaelManaged rDel = new RijndaelManaged();
				// Setting KeySize here generates a new random 256-bit key and IV for each export.
				rDel.KeySize = 256;
				// The header holds the 32-byte key followed by the 16-byte IV. The IV is 16 bytes
				// because the Rijndael block size stays at its 128-bit default.
				byte[] encryptedHeader = new byte[48];
				System.Array.Copy(rDel.Key, encryptedHeader, 32);
				System.Array.Copy(rDel.IV, 0, encryptedHeader, 32, 16);
				// With padding off (the false argument), RSA uses PKCS#1 v1.5. The ciphertext is
				// as long as the RSA modulus, for example 256 bytes for a 2048-bit key. A reader
				// must split the stream at that length, and the AES data follows it.
				byte[] encryptedtHeaderCipher = rsaProvider.Encrypt(encryptedHeader, false);
				resultStream.Write(encryptedtHeaderCipher, 0, encryptedtHeaderCipher.Length);
				#endregion
				using (CryptoStream resultCryptoStream = new CryptoStream(resultStream,
										rDel.CreateEncryptor(),
										CryptoStreamMode.Write))
					resultDataSet.WriteXml(resultCryptoStream,	XmlWriteMode.WriteSchema);
				// ToArray must come after the CryptoStream is disposed, because disposing it
				// writes the final padded block. ToArray still works after the CryptoStream has
				// closed the MemoryStream.
				encryptedByteArray = resultStream.ToArray();
			}
			resultDataSet.Dispose();
			return Tools.EncodeBase64(encryptedByteArray);
			#endregion
		}

		#endregion
	}

	#endregion // Project
}
