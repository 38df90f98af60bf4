/*
 * Wraps a titler as a list of scriptable text blocks, one per text node and in the same order, so
 * a block's index is its node's index. Edits inside any block and removals of blocks both surface
 * through the single Modified event. RemoveBlockAt keeps the block list, the node list and the
 * animation timeline rows aligned.
 */
using System;
using System.Collections.Generic;
using filter = Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary;
using nodes = Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary;

namespace Sony.RaldaVo.TextGen.CoreGraphics.Scripting
{
    public class ScriptableTitler
    {
        public delegate void ModifyNotification();
        public event ModifyNotification Modified;

        private filter.Titler titler;
        private List<ScriptableTextBlock> blocks;

        public ScriptableTitler(filter.Titler titler)
        {
            this.titler = titler;
            blocks = new List<ScriptableTextBlock>();

            ScriptableTextBlock block;
            foreach (nodes.MetaTextNode metaText in titler.MetaTextNodes)
            {
                block = new ScriptableTextBlock(titler, metaText);
                block.Modified += ScriptableBlockModified;
                blocks.Add(block);
            }
        }

        public int BlockCount { get { return blocks.Count; } }
        public ScriptableTextBlock GetBlock(int index)
        {
            return blocks[index];
        }

        /// <summary>
        /// Removes the block and the node at index and drops that node's timeline row. It then
        /// shifts the rows of later nodes down by one so their keys match the new node indices. An
        /// out-of-range index throws from the block list before anything changes.
        /// </summary>
        public void RemoveBlockAt(int index)
        {
            blocks.RemoveAt(index);
            titler.MetaTextNodes.RemoveAt(index);
            titler.AnimationTimeline.RowContainer.RemoveRow(titler, "MetaTextNodes." +
              CorePrimitives.DataBinding.IndexPropertyString(null, index), true, false);
            titler.AnimationTimeline.RowContainer.RippleIndices("MetaTextNodes", index, -1);

            if (Modified != null)
                Modified();
        }

        /// <summary>
        /// Compares whole block texts, not substrings, folding case with ToLower on both sides;
        /// returns the first match or null.
        /// </summary>
        public ScriptableTextBlock FindBlock(string text, bool caseInSensitive)
        {
            if (caseInSensitive)
                text = text.ToLower();

            foreach (ScriptableTextBlock block in blocks)
            {
                if (caseInSensitive)
                {
                    if (block.Text.ToLower() == text)
                        return block;
                }
                else
                {
                    if (block.Text == text)
                        return block;
                }
            }

            return null;
        }

        private void ScriptableBlockModified(ScriptableTextBlock block)
        {
            if (Modified != null)
                Modified();
        }
    }
}
