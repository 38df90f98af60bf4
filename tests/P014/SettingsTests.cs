using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using Sony.RaldaVo;
using Sony.RaldaVo.ExternalVideoDevice;
using Xunit;

namespace Tests.P014
{
    public class SettingsTests
    {
        // A device's settings as a device module declares them.
        class DeckSettings : Settings
        {
            public DeckSettings()
            {
                InitBool("CaptureUse10Bit", 4, false);
                InitInt32("CaptureTimecodeOffsetFrames", 4, 0);
                InitDouble("RecEngageDelay", 2, 1.5);
                InitString("DisplayID", 1, String.Empty);
            }
        }

        class Recipient : IMessageRecipient
        {
            public readonly List<string> Names = new List<string>();
            public void ReceiveMessage(IMessage msg)
            {
                string name;
                Assert.Equal((uint)SettingsMessageType.PrefChanged, msg.What());
                Assert.Equal(0, msg.FindString("Name", 0, out name));
                Names.Add(name);
            }
        }

        // IStream over a MemoryStream (test plumbing).
        class MemoryIStream : IStream
        {
            public readonly MemoryStream Inner = new MemoryStream();
            public void Read(byte[] pv, int cb, IntPtr pcbRead)
            {
                int n = Inner.Read(pv, 0, cb);
                if (pcbRead != IntPtr.Zero) Marshal.WriteInt32(pcbRead, n);
            }
            public void Write(byte[] pv, int cb, IntPtr pcbWritten)
            {
                Inner.Write(pv, 0, cb);
                if (pcbWritten != IntPtr.Zero) Marshal.WriteInt32(pcbWritten, cb);
            }
            public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition) { Inner.Seek(dlibMove, (SeekOrigin)dwOrigin); }
            public void SetSize(long libNewSize) { Inner.SetLength(libNewSize); }
            public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten) { throw new NotSupportedException(); }
            public void Commit(int grfCommitFlags) { }
            public void Revert() { }
            public void LockRegion(long libOffset, long cb, int dwLockType) { }
            public void UnlockRegion(long libOffset, long cb, int dwLockType) { }
            public void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, int grfStatFlag) { throw new NotSupportedException(); }
            public void Clone(out IStream ppstm) { throw new NotSupportedException(); }
        }

        [Fact]
        public void SetNotifiesRecipientsOnlyOnChange()
        {
            DeckSettings settings = new DeckSettings();
            Recipient recipient = new Recipient();
            settings.BeginNotifications(recipient);

            settings.SetBool("CaptureUse10Bit", 4, true);
            settings.SetBool("CaptureUse10Bit", 4, true);   // same value: no message
            settings.SetDouble("RecEngageDelay", 2, 2.5);
            settings.EndNotifications(recipient);
            settings.SetInt32("CaptureTimecodeOffsetFrames", 4, -3);

            Assert.Equal(new[] { "CaptureUse10Bit", "RecEngageDelay" }, recipient.Names);
            bool use10Bit;
            ((ISettingsEx)settings).GetBool("CaptureUse10Bit", 4, out use10Bit);
            Assert.True(use10Bit);
            Assert.Equal(-3, settings.GetInt32("CaptureTimecodeOffsetFrames", 4));
        }

        [Fact]
        public void UnknownNameOrOtherFlagsThrow()
        {
            DeckSettings settings = new DeckSettings();
            Assert.Throws<ArgumentException>(() => settings.GetBool("Nope", 4));
            Assert.Throws<ArgumentException>(() => settings.SetBool("CaptureUse10Bit", 1, true));
            Assert.Throws<ArgumentException>(() => settings.GetInt32("CaptureUse10Bit", 4));
        }

        [Fact]
        public void SaveAndLoadRoundTripAndDefaults()
        {
            DeckSettings settings = new DeckSettings();
            settings.SetString("DisplayID", 1, "\\\\.\\DISPLAY2");
            settings.SetDouble("RecEngageDelay", 2, 3.0);
            Assert.Equal(NativeConstants.S_OK, settings.IsDirty());

            MemoryIStream stream = new MemoryIStream();
            settings.Save(stream, true);
            Assert.Equal(NativeConstants.S_FALSE, settings.IsDirty());
            ULARGE_INTEGER size;
            settings.GetSizeMax(out size);
            Assert.Equal((ulong)stream.Inner.Length, size.QuadPart);

            DeckSettings loaded = new DeckSettings();
            stream.Inner.Position = 0;
            loaded.Load(stream);
            Assert.Equal("\\\\.\\DISPLAY2", loaded.GetString("DisplayID", 1));
            Assert.Equal(3.0, loaded.GetDouble("RecEngageDelay", 2));

            loaded.SetDefaults(2);                          // print entries only
            Assert.Equal(1.5, loaded.GetDouble("RecEngageDelay", 2));
            Assert.Equal("\\\\.\\DISPLAY2", loaded.GetString("DisplayID", 1));
        }
    }
}
