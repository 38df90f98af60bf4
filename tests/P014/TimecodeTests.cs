using System;
using Sony.RaldaVo;
using Xunit;

namespace Tests.P014
{
    public class TimecodeTests
    {
        static readonly SMPTETimecodeFactory Factory = new SMPTETimecodeFactory();

        static IEditSMPTETimecode Edit(SMPTEType type, string text)
        {
            IEditSMPTETimecode tc;
            Factory.CreateEditFromTimecodeString(type, text, out tc);
            return tc;
        }

        static string Text(object tc)
        {
            string s;
            ((ISMPTETimecode)tc).CreateTimecodeString(out s);
            return s;
        }

        [Fact]
        public void NonDropArithmeticAndTextForms()
        {
            IEditSMPTETimecode tc = Edit(SMPTEType.EBU, "01:02:03:04");
            Assert.Equal((uint)(((1 * 60 + 2) * 60 + 3) * 25 + 4), tc.ConvertToFrameCount());
            Assert.Equal(0x01020304u, tc.ConvertToBCD());

            tc.AddFrames(21);                      // 01:02:03:25 carries into the seconds
            Assert.Equal("01:02:04:00", Text(tc));
            tc.SubtractSeconds(5);
            Assert.Equal("01:01:59:00", Text(tc));

            tc.InitFromTimecodeString(SMPTEType.EBU, "00:00:00:01");
            tc.SubtractFrames(2);                  // wraps around midnight
            Assert.Equal("23:59:59:24", Text(tc));

            Assert.Equal("00:00:10:00", Text(Edit(SMPTEType.EBU, "1000")));   // packed digits
            Assert.Equal("00:00:00:07", Text(Edit(SMPTEType.EBU, "7")));

            ISMPTETimecode later;
            Factory.CreateReadOnlyFromBCD(SMPTEType.EBU, 0x00000101u, out later);
            Assert.Equal(CompareOrder.Later, later.Compare((ISMPTETimecode)Edit(SMPTEType.EBU, "00:00:01:00")));
            Assert.Equal(CompareOrder.LessThan, Edit(SMPTEType.EBU, "00:00:01:00").Compare(later));
        }

        [Fact]
        public void TimeConversionRoundTripsAtNtscRate()
        {
            IEditSMPTETimecode tc = Edit(SMPTEType.NonDrop, "00:00:01:00");
            Assert.Equal(10010000L, tc.ConvertToTime());     // 30 frames at 30000/1001 fps
            Assert.Equal(333667L, Factory.ConvertSMPTETypeToNanosPerFrame(SMPTEType.NonDrop));

            for (uint frames = 0; frames < 5000; frames += 7)
            {
                tc.UpdateWithFrameCount(frames);
                IEditSMPTETimecode back;
                Factory.CreateEditFromTime(SMPTEType.NonDrop, tc.ConvertToTime(), out back);
                Assert.Equal(frames, back.ConvertToFrameCount());
            }
            Assert.Equal(SMPTEType.PAL, Factory.ConvertFrameRateToSMPTEType(25.0));
            Assert.Equal(SMPTEType.NTSC, Factory.ConvertFrameRateToSMPTEType(29.97));
        }

        [Fact]
        public void DropFrameSkipsTwoLabelsExceptEveryTenthMinute()
        {
            IEditSMPTETimecode tc;
            Factory.CreateEditFromFrameCount(SMPTEType.Drop, 1799, out tc);
            Assert.Equal("00:00:59;29", Text(tc));
            tc.AddFrames(1);
            Assert.Equal("00:01:00;02", Text(tc));           // ;00 and ;01 are skipped
            Assert.Equal(1800u, tc.ConvertToFrameCount());

            tc.UpdateWithFrameCount(17982);                   // ten minutes
            Assert.Equal("00:10:00;00", Text(tc));            // tenth minute keeps its labels
            tc.SubtractFrames(1);
            Assert.Equal("00:09:59;29", Text(tc));

            tc.UpdateWithFrameCount(17982u * 6u * 24u - 1u);  // last frame of the day
            Assert.Equal("23:59:59;29", Text(tc));
            tc.AddFrames(1);
            Assert.Equal("00:00:00;00", Text(tc));

            tc.UpdateWithTimecodeString("01:00:00;00");
            Assert.Equal(107892u, tc.ConvertToFrameCount());

            for (uint frames = 0; frames < 40000; frames++)
            {
                tc.UpdateWithFrameCount(frames);
                IEditSMPTETimecode again = Edit(SMPTEType.Drop, Text(tc));
                Assert.Equal(frames, again.ConvertToFrameCount());
            }
        }

        [Fact]
        public void DroppedLabelIsRejected()
        {
            IEditSMPTETimecode tc;
            Factory.CreateEdit(out tc);
            Assert.Throws<ArgumentOutOfRangeException>(() => tc.InitFromSettings(SMPTEType.DropFrame, 0, 1, 0, 1));
            tc.InitFromSettings(SMPTEType.DropFrame, 0, 10, 0, 1);
            Assert.Equal("00:10:00;01", Text(tc));
        }

        [Theory]
        [InlineData("12:3x:00:00")]
        [InlineData("00:00:60:00")]
        [InlineData("00:00:00:25")]
        [InlineData("1:2:3:4:5")]
        [InlineData("")]
        public void BadTimecodeStringThrowsFormatException(string text)
        {
            Assert.Throws<FormatException>(() => Edit(SMPTEType.EBU, text));
        }

        [Fact]
        public void ReadOnlyTimecodeRefusesEdits()
        {
            ISMPTETimecode ro;
            Factory.CreateReadOnlyFromTimecodeString(SMPTEType.EBU, "00:00:01:00", out ro);
            Assert.Throws<InvalidOperationException>(() => ((IEditSMPTETimecode)ro).AddFrames(1));
            Assert.Equal("00:00:01:00", Text(ro));
        }
    }
}
