using System;
using System.Collections.Generic;
using TurboVUiForms;
using Xunit;

namespace TurboVUi.Tests
{
    public class FormsModelTests
    {
        [Theory]
        [InlineData("8.1.2", 8)]
        [InlineData("7", 7)]
        [InlineData("", 8)]
        [InlineData(null, 8)]
        public void GatewayMajorVersionIsTheLeadingNumberOrEightWhenNeverLearned(string version, int major)
        {
            Assert.Equal(major, GatewayItemModel.GetGatewayMajorVersionFromString(version));
        }

        [Fact]
        public void GatewayMajorVersionOfGarbageThrows()
        {
            Assert.Throws<FormatException>(() => GatewayItemModel.GetGatewayMajorVersionFromString("abc"));
        }

        [Fact]
        public void ContextMenuIconFollowsShowContextMenuIconAndEveryChangeIsAnnounced()
        {
            var item = new ListViewItemModel("Title", "", "", ImageLabelIconMode.Icon);
            var changed = new List<string>();
            item.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            ListViewItemModel clicked = null;
            item.ContextMenuClickCommand.OnClick += m => clicked = m;

            item.ShowContextMenuIcon = true;
            Assert.True(item.IsContextMenuIconVisible);
            Assert.Contains("IsContextMenuIconVisible", changed);

            changed.Clear();
            item.Detail = "Connecting...";
            item.Detail = "Connecting...";
            item.IsSelected = true;
            Assert.Equal(new[] { "Detail", "IsSelected" }, changed);

            item.ContextMenuClickCommand.Execute(null);
            Assert.Same(item, clicked);
        }
    }
}
