/*
 * Reads, writes and deletes blobs keyed by Guid through a getter and a setter delegate supplied at
 * construction, wrapping .NET streams as COM streams for them. Byte-array and object helpers sit
 * on top of GetStream and SetStream, with objects serialized by BinaryFormatter. A missing entry
 * makes the readers return false or null rather than throw.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Sony.Vegas;
namespace Sony.Vegas {
  public class CustomDataContainer {
    private readonly GenericMetadataGetter myGetter;
    private readonly GenericMetadataSetter mySetter;

    internal delegate int GenericMetadataGetter(Guid dataID, System.Runtime.InteropServices.ComTypes.IStream comStream);
    internal delegate void GenericMetadataSetter(Guid dataID, UIntPtr cbData, System.Runtime.InteropServices.ComTypes.IStream comStream);

    internal CustomDataContainer(GenericMetadataGetter getter, GenericMetadataSetter setter) {
      myGetter = getter;
      mySetter = setter;
    }
    public bool GetStream(Guid dataID, Stream dataStream) {
      COMStreamWrapper comStream = new COMStreamWrapper(dataStream);
      // The getter's HRESULT decides the outcome: 0 means found, 1 means absent, and any other
      // value is raised as a COMException carrying that code.
      int hr = myGetter(dataID, comStream);
      if (0 == hr)
        return true; // found
      else if (1 == hr)
        return false; // S_FALSE (not found)
      else
        throw new System.Runtime.InteropServices.COMException("Failed to get custom data", hr);
    }
    public void SetStream(Guid dataID, Stream dataStream, int cbData) {
      if (null == dataStream)
        throw new ArgumentNullException();
      // Zero or negative sizes are rejected, so an empty byte array cannot be stored this way;
      // removal goes through DeleteData.
      if (0 >= cbData)
        throw new ArgumentOutOfRangeException();

      COMStreamWrapper comStream = new COMStreamWrapper(dataStream);
      mySetter(dataID, (UIntPtr)(ulong)cbData, comStream);
    }

    public byte[] GetBytes(Guid dataID) {
      MemoryStream dataStream = new MemoryStream();
      if (false == GetStream(dataID, dataStream))
        return null;
      return dataStream.ToArray();
    }
    public void SetBytes(Guid dataID, byte[] data) {
      SetStream(dataID, new MemoryStream(data), data.Length);
    }
    public void SetBytes(Guid dataID, byte[] data, int index, int count) {
      SetStream(dataID, new MemoryStream(data, index, count), count);
    }
    public object GetObject(Guid dataID) {
      MemoryStream dataStream = new MemoryStream();
      if (false == GetStream(dataID, dataStream))
        return null;
      // Rewinds before deserializing so reading starts at the first byte the getter wrote.
      dataStream.Seek(0, SeekOrigin.Begin);
      BinaryFormatter formatter = new BinaryFormatter();
      return formatter.Deserialize(dataStream);
    }
    public void SetObject(Guid dataID, object obj) {
      MemoryStream dataStream = new MemoryStream();
      BinaryFormatter formatter = new BinaryFormatter();
      formatter.Serialize(dataStream, obj);
      dataStream.Seek(0, SeekOrigin.Begin);
      // SetStream takes an int size, so a serialized length above Int32.MaxValue is refused here
      // instead of being cut down by the cast.
      if (Int32.MaxValue < dataStream.Length)
        throw new ArgumentException("serialized object too large");
      SetStream(dataID, dataStream, (int)dataStream.Length);
    }

    public void DeleteData(Guid dataID) {
      // A zero size together with a null stream is what the setter receives to delete an entry.
      mySetter(dataID, UIntPtr.Zero, null);
    }
  }
}
