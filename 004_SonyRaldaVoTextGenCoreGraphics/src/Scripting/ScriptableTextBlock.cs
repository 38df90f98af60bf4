/*
 * Exposes one text node of a titler for scripted edits. The constructor caches the node's full
 * text. ReplaceSubstring edits the node through an EditContext whose Edited callback keeps the
 * animation timeline's rows keyed to the right characters, then refreshes the cached text and
 * raises Modified. Text reflects the node only as of the last edit made through this object.
 */
using System;
using System.Text;
using filter = Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary;
using nodes = Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary;

namespace Sony.RaldaVo.TextGen.CoreGraphics.Scripting
{
    public class ScriptableTextBlock
    {
        public delegate void ModifyNotification(ScriptableTextBlock block);
        public event ModifyNotification Modified;

        private filter.Titler titler;
        private nodes.MetaTextNode node;
        private string text;

        public ScriptableTextBlock(filter.Titler titler, nodes.MetaTextNode node)
        {
            this.titler = titler;
            this.node = node;

            this.text = this.node.TextSource.SubString(0, this.node.TextSource.TextLength);
        }

        public string Text { get { return text; } }

        /// <summary>
        /// Replaces exactly characters characters at index; a zero count is rejected, so this
        /// cannot insert without deleting. For the text "Hello", index 1 and count 3 remove "ell".
        /// The properties of the span being replaced are cloned into ActiveSpanProperties before
        /// the delete, while that span still exists.
        /// </summary>
        public void ReplaceSubstring(int index, int characters, string replacement)
        {
            if (index < 0 || characters <= 0 || (index + characters) > text.Length)
                throw new ArgumentOutOfRangeException();
           
				nodes.MetaTextNode.EditContext editContext = new nodes.MetaTextNode.EditContext(node);
            editContext.Edited += editContext_Edited;
			
            node.TextSource.ActiveSpanProperties = node.TextSource.GetEditSpan(index, characters).Properties.Clone();
            // Delete must come before Insert at the same index; both report their operations
            // through the same editContext.
            node.Delete(index, characters, editContext);
            node.Insert(index, replacement, editContext, true);
            node.CascadingRenderStrength = 1.0;
            node.UpdateSubNodeMatrices(); 

            // Update to remove property animations on z-deleted characters
            titler.AnimationTimeline.RowContainer.RemoveDisabledChildRows();

            // Update to reflect visible characters' indices information
            titler.AnimationTimeline.RowContainer.UpdateDescriptions(true); // true makes the update recursive


            // Re-read from the node rather than patched locally, so the cache matches whatever the
            // node ended up holding.
            text = node.TextSource.SubString(0, node.TextSource.TextLength);

            if (Modified != null)
                Modified(this);
        }

        /// <summary>
        /// Turns each reported edit into timeline row updates. Keys have the form
        /// MetaTextNodes.&lt;node index&gt;.&lt;sub-node binding&gt;.&lt;index&gt;. hierKey stops
        /// before the last index and is the prefix whose entries RippleIndices shifts.
        /// </summary>
        private void editContext_Edited(nodes.MetaTextNode node, nodes.MetaTextNode.EditContext.EditOperation editOp)
        {
            filter.Titler titler = this.titler as filter.Titler;
            Timeline timeline = this.titler.AnimationTimeline;

            // Sentinel operations only refresh the node's statistics and touch no rows.
            if (editOp.Type == nodes.MetaTextNode.EditContext.EditOperation.EditType.Sentinel)
            {
                node.UpdateInternalStats();
                return;
            }

            int index;

            string subNodesKey =
                "MetaTextNodes." + CorePrimitives.DataBinding.IndexPropertyString(null, titler.MetaTextNodes.IndexOf(node));
            string nodesKey = node.MetaTextSubNodeBinding(
                editOp.SubNode, editOp.LineIndex, editOp.WordIndex, editOp.CharacterIndex, true, out index);
            string hierKey = subNodesKey + "." + nodesKey;
            string fullKey = hierKey + "." + CorePrimitives.DataBinding.IndexPropertyString(null, index);

            switch (editOp.Type)
            {
                // Insert shifts the rows from index upward by one first, then re-enables any row
                // stored under the sub-node's EditKey at the freed key.
                case nodes.MetaTextNode.EditContext.EditOperation.EditType.Insert:
                    timeline.RowContainer.RippleIndices(hierKey, index, 1);

                    if (editOp.SubNode.EditKey > 0)
                    {
                        timeline.RowContainer.EnableRow(editOp.SubNode.EditKey, fullKey);
                    }

                    break;

                // Delete runs in the opposite order: the row is disabled while fullKey still names
                // the removed character, then rows from index + 1 shift down by one, so the
                // disabled row itself is not renumbered.
                case nodes.MetaTextNode.EditContext.EditOperation.EditType.Delete:
                    if (editOp.SubNode.EditKey > 0)
                    {
                        timeline.RowContainer.DisableRow(fullKey, editOp.SubNode.EditKey);
                    }

                    timeline.RowContainer.RippleIndices(hierKey, index + 1, -1);

                    break;

                case nodes.MetaTextNode.EditContext.EditOperation.EditType.Move:
                    // The out index is overwritten with the destination index, while fullKey,
                    // built earlier, keeps the source position.
                    string toIndexString = node.MetaTextSubNodeBinding(
                        editOp.SubNode, editOp.LineIndexTo, editOp.WordIndexTo, editOp.CharacterIndexTo, true, out index);
                    string newFullkey = subNodesKey + "." + toIndexString + "." + CorePrimitives.DataBinding.IndexPropertyString(null, index);

                    timeline.RowContainer.Move(titler, fullKey, newFullkey);

                    break;

                default:
                    throw new NotImplementedException("Text edit operation");
            }
        }

        /// <summary>
        /// Replaces only the first match. The pattern is normalised to form C before the search,
        /// and its length after normalisation is the count removed. An empty pattern matches at 0
        /// with length 0, which the other overload rejects with ArgumentOutOfRangeException.
        /// </summary>
        public void ReplaceSubstring(string pattern, string replacement, bool caseInSensitiveSearch)
        {
            pattern = pattern.Normalize(System.Text.NormalizationForm.FormC);

            int index = text.IndexOf(pattern, caseInSensitiveSearch ?
                StringComparison.CurrentCultureIgnoreCase : StringComparison.CurrentCulture);

            if (index >= 0)
                ReplaceSubstring(index, pattern.Length, replacement);
        }
    }
}
