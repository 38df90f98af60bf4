using System;
using System.IO;
using Sony.RaldaVo.VideoEffectsUI;
using Sony.RaldaVo.VideoEffectsUI.OFXParam;
using Xunit;

namespace Tests.P018
{
    [Collection("P018 UI")]
    public class PropertySetTests
    {
        [Fact]
        public void Save_and_Load_keep_every_value_in_order()
        {
            PropertySet ps = new PropertySet();
            ps.SetDouble("d", 1.5);
            ps.SetInt3D("i3", 1, 2, 3);
            ps.SetEnum("e", 2, "Two");
            ps.SetBool("b", true);
            ps.SetColor("c", 0.1, 0.2, 0.3, 0.4);
            ps.SetString("s", "text");
            string file = Path.GetTempFileName();
            ps.Save(file);

            PropertySet back = PropertySet.Load(file);
            File.Delete(file);
            Assert.Equal(6, back.NumberOfProperties);
            Assert.Equal("i3", back.GetPropertyByIndex(1));
            Assert.Equal(1.5, back.GetDouble("d"));
            Assert.Equal(3, back.GetInt3D("i3").Z);
            Assert.Equal("Two", back.GetEnumStr("e"));
            Assert.True(back.GetBool("b"));
            Assert.Equal(0.4, back.GetColor("c").A);
            Assert.Equal(Sony.RaldaVo.VideoEffectsUI.OFXParam.ParamTypeEnum.String, back.GetPropertyType("s"));
        }

        [Fact]
        public void The_3D_change_events_carry_all_three_values()
        {
            PropertySet ps = new PropertySet();
            double[] d = null;
            int[] i = null;
            ps.ValueChangedDouble3D += (n, x, y, z) => d = new[] { x, y, z };
            ps.ValueChangedInt3D += (n, x, y, z) => i = new[] { x, y, z };
            ps.SetDouble3D("d", 1, 2, 3);
            ps.SetInt3D("i", 4, 5, 6);
            Assert.Equal(new double[] { 1, 2, 3 }, d);
            Assert.Equal(new[] { 4, 5, 6 }, i);

            // the 3D slider reports its three values when one of its parts moves
            Slider3D s = new Slider3D();
            s.SetRange(0, 0, 0, 10, 10, 10);
            double[] got = null;
            s.ValueChanged += (from, x, y, z) => got = new[] { x, y, z };
            s.SetValue(1, 2, 0);
            s.ValueZ = 7;
            Assert.Equal(new double[] { 1, 2, 7 }, got);
        }
    }
}
