/*
 * Checks that UIUtils.AddElementToParent fills three container kinds (a user control's content, a
 * panel's children and a content control's content) and moves elements only when forced, and that
 * RemoveElementFromParent clears a border's child.
 */
using System.Windows.Controls;
using SMSBackup.Core;
using Xunit;

namespace SMSBackup.Tests.Core
{
    public class UIUtilsTests
    {
        [Fact]
        public void AddElementToParent_AttachesMovesWhenForcedAndDetaches()
        {
            var user = new UserControl();
            var panel = new StackPanel();
            var content = new ContentControl();
            var border = new Border();

            var a = new TextBlock();
            var b = new TextBlock();
            var c = new TextBlock();
            UIUtils.AddElementToParent(user, a, false);
            UIUtils.AddElementToParent(panel, b, false);
            UIUtils.AddElementToParent(content, c, false);
            Assert.Same(a, user.Content);
            Assert.Same(b, panel.Children[0]);
            Assert.Same(c, content.Content);

            // Without force an attached element stays; with force it leaves its parent.
            UIUtils.AddElementToParent(panel, a, false);
            // a is still under user, so the non-forced add left it where it was.
            Assert.Same(user, a.Parent);
            UIUtils.AddElementToParent(panel, a, true);
            Assert.Null(user.Content);
            Assert.Same(panel, a.Parent);
            // user's content was emptied when a left it, so c takes that slot.
            UIUtils.AddElementToParent(user, c, true);
            Assert.Null(content.Content);
            Assert.Same(user, c.Parent);
            UIUtils.AddElementToParent(content, b, true);
            // The panel held b and then a, and forcing b into content removes it, leaving only a.
            Assert.Equal(new[] { a }, panel.Children);
            Assert.Same(content, b.Parent);

            // Border is a fourth container kind, used here only for removal.
            var d = new TextBlock();
            border.Child = d;
            UIUtils.RemoveElementFromParent(d);
            Assert.Null(border.Child);
            Assert.Null(d.Parent);
        }
    }
}
