/*
 * Lets a component accept a StyleInfo and report its name.
 */
using System;

namespace Sony.RaldaVo.VideoEffectsUI
{
    public interface IStylableObject
    {
        void SetStyle(StyleInfo style);
        String ComponentName { get; }
    }
}
