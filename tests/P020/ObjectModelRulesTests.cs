using System;
using Sony.Vegas;
using Xunit;

namespace Tests.P020
{
    /// <summary>
    /// Rules of the object model that hold without an editor behind it: timecode arithmetic in the
    /// editor's 100-nanosecond units, and how custom commands are named, nested and checked.
    /// (Timecode text formats, command ids and script runs go through the editor: they are tested
    /// with the editor stand-in.)
    /// </summary>
    public class ObjectModelRulesTests
    {
        [Fact]
        public void Timecode_units_round_and_add()
        {
            // Seconds and milliseconds become 100 ns units, rounded half up.
            Timecode a = ProjectTimecode.FromSeconds(null, 1.5);
            Timecode b = ProjectTimecode.FromMilliseconds(null, 250);
            Assert.Equal(15000000L, a.Nanos);
            Assert.Equal(0L, ProjectTimecode.FromMilliseconds(null, 0.00004).Nanos);
            Assert.Equal(1L, ProjectTimecode.FromMilliseconds(null, 0.00005).Nanos);

            Timecode sum = a + b;
            Assert.Equal(1750.0, sum.ToMilliseconds(), 6);
            Assert.Equal(-12500000L, (b - a).Nanos);
            Assert.True(b < a && a >= b && sum > a);
            Assert.Equal(ProjectTimecode.FromNanos(null, 17500000), sum);
            Assert.Equal(0, sum.CompareTo(ProjectTimecode.FromNanos(null, 17500000)));
        }

        [Fact]
        public void Command_full_names_join_parents_with_periods()
        {
            CustomCommand root = new CustomCommand(CommandCategory.Tools, "Custom");
            CustomCommand widget = new CustomCommand(CommandCategory.Tools, "MyWidget");
            CustomCommand script = new CustomCommand(CommandCategory.Tools, "MyScript");
            Assert.True(root.AddChild(widget));
            Assert.True(widget.AddChild(script));
            Assert.Equal("Custom.MyWidget.MyScript", script.FullName);

            widget.DisplayName = "Widget";
            Assert.Equal("Custom.Widget.MyScript", script.FullDisplayName);
            Assert.Equal("MyScript", script.MenuItemName);
        }

        [Fact]
        public void AddChild_refuses_other_categories_duplicates_and_second_parents()
        {
            CustomCommand root = new CustomCommand(CommandCategory.Edit, "Root");
            Assert.False(root.AddChild(new CustomCommand(CommandCategory.View, "Other")));
            CustomCommand child = new CustomCommand(CommandCategory.Edit, "Run");
            Assert.True(root.AddChild(child));
            Assert.False(root.AddChild(new CustomCommand(CommandCategory.Edit, "Run")));
            Assert.True(root.AddChild(new CustomCommand(CommandCategory.Edit, "run")));
            Assert.False(new CustomCommand(CommandCategory.Edit, "Elsewhere").AddChild(child));
            Assert.Equal(2, root.GetChildren().Count);
        }

        [Fact]
        public void Command_constructor_checks_category_and_name()
        {
            Assert.Throws<ArgumentException>(() => new CustomCommand(CommandCategory.Unknown, "X"));
            Assert.Throws<ArgumentException>(() => new CustomCommand(CommandCategory.Tools, ""));
            new CustomCommand(CommandCategory.Web, new string('a', 259));
            Assert.Throws<ApplicationException>(() => new CustomCommand(CommandCategory.Web, new string('a', 260)));
        }

        [Fact]
        public void Category_display_names_come_from_the_string_table()
        {
            Assert.Equal("Tools", CustomCommand.CategoryDisplayName(CommandCategory.Tools));
            Assert.Equal("Scripts", CustomCommand.CategoryDisplayName(CommandCategory.Scripts));
        }
    }
}
