using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using Sony.Vegas;
using ProjectInterchange.Resources.FcpXExport;

namespace LorveNo
{
    /// <summary>
    /// The resources element of an FCPXML project: the project format (always "r1", which
    /// FcpXSequence looks up), the effects the sequence refers to by name, and one asset per media file.
    /// </summary>
    public class FcpXResources
    {
        /// <summary>Gives the id of the format resource that matches a media item.</summary>
        public delegate string MediaFormatIdDelegate(Media media);

        private readonly XmlElement eltResources;
        private readonly Project myProject;
        private readonly string frameDuration;
        private int nextId = 1;

        public FcpXResources(XmlElement eltProject, Project project)
        {
            myProject = project;
            eltResources = XmlHelper.AddChild(eltProject, "resources");
            frameDuration = FcpXCommon.GetFrameDuration(project.Video.FrameRate, project.Video.FieldOrder);
            if (frameDuration == null)
                throw new Exception(FcpXExportRes.ErrorInvalidFrameRate);

            XmlElement eltFormat = XmlHelper.AddChild(eltResources, "format");
            eltFormat.SetAttribute("id", NewId());
            eltFormat.SetAttribute("frameDuration", frameDuration);
            eltFormat.SetAttribute("width", project.Video.Width.ToString(CultureInfo.InvariantCulture));
            eltFormat.SetAttribute("height", project.Video.Height.ToString(CultureInfo.InvariantCulture));
            eltFormat.SetAttribute("fieldOrder", GetFieldOrder(project.Video.FieldOrder));

            XmlElement eltEffect = XmlHelper.AddChild(eltResources, "effect");
            eltEffect.SetAttribute("id", NewId());
            eltEffect.SetAttribute("name", "Cross Dissolve");
            eltEffect.SetAttribute("uid", "FxPlug:4731E73A-8DAC-4113-9A30-AE85B1761265");
        }

        private string NewId()
        {
            return "r" + (nextId++).ToString(CultureInfo.InvariantCulture);
        }

        private static string GetFieldOrder(VideoFieldOrder fieldOrder)
        {
            switch (fieldOrder)
            {
                case VideoFieldOrder.UpperFieldFirst: return "upper first";
                case VideoFieldOrder.LowerFieldFirst: return "lower first";
                default: return "progressive";
            }
        }

        /// <summary>All media share the project format.</summary>
        public string GetMediaFormatId(Media media)
        {
            return "r1";
        }

        /// <summary>Adds the asset of a media file once; the sequence finds it by its src.</summary>
        public void AddAsset(Media media)
        {
            string src = FcpXCommon.GetExportPath(media.FilePath);
            if (eltResources.SelectSingleNode("./asset[@src = \"" + src + "\"]") != null)
                return;

            XmlElement eltAsset = XmlHelper.AddChild(eltResources, "asset");
            eltAsset.SetAttribute("id", NewId());
            eltAsset.SetAttribute("name", Path.GetFileNameWithoutExtension(media.FilePath));
            eltAsset.SetAttribute("src", src);
            eltAsset.SetAttribute("start", FcpXSequence.GetDuration(VegasCommon.GetStartTimecode(media), frameDuration));
            eltAsset.SetAttribute("duration", FcpXSequence.GetDuration(media.Length.FrameCount, frameDuration));
            eltAsset.SetAttribute("hasVideo", media.HasVideo() ? "1" : "0");
            eltAsset.SetAttribute("hasAudio", media.HasAudio() ? "1" : "0");
            if (media.HasVideo())
                eltAsset.SetAttribute("format", GetMediaFormatId(media));
            if (media.HasAudio())
            {
                AudioStream audio = media.GetAudioStreamByIndex(0);
                eltAsset.SetAttribute("audioSources", "1");
                eltAsset.SetAttribute("audioChannels", audio.Channels.ToString(CultureInfo.InvariantCulture));
                eltAsset.SetAttribute("audioRate", audio.SampleRate.ToString(CultureInfo.InvariantCulture));
            }
        }
    }
}
