/*
 * Wraps one SearchNode as a negated operand, so negations can nest inside other search nodes.
 */
using System;
using System.Security.Cryptography;
using System.Drawing.Imaging;
using log4net;
using Microsoft.Win32;

namespace Sony.RaldaVo.MediaMgr
{
    [System.Serializable]
    public class NegationNode : SearchNode
    {
        public SearchNode child;
        public NegationNode(SearchNode childNode)
        {
            // The child is stored as given, and null is accepted.
            this.child = childNode;
        }
    }
}
