using System;
using System.Collections.Generic;
using System.Windows.Forms;
using EditorHost;
using Sony.Vegas;

namespace Tests.P006
{
    /// <summary>
    /// What the editor stand-in does not offer part 006 yet, answered over it (host-needs items
    /// 8-11): the product id, an MP4 renderer with the site presets part 006 looks up by GUID,
    /// and a render begun without waiting that answers Pending and finishes later on the UI thread.
    /// </summary>
    static class Overlays
    {
        public const uint MP4RendererID = 2;

        // The presets part 006 asks for, with a video data rate (bits/s) each.
        static readonly Guid[] thePresets = {
            new Guid("6cc295b5-2487-456d-b40d-2aa00133e978"), new Guid("f0666dfa-7e74-49d1-9dc6-122c62b01cb3"),
            new Guid("f076ea73-aacf-4743-a52c-549eea90e1fb"), new Guid("dc1a58ba-549e-4a91-925f-ba3319e9a130"),
            new Guid("0d251b6e-6271-47ec-a8d3-cfb5b8ee0f4e"), new Guid("ea345a6d-ed81-462f-9d52-0a87ab6f3055"),
        };
        static readonly long[] theRates = { 8000000, 5000000, 2500000, 1000000, 2000000, 800000 };

        static Dictionary<string, Func<object[], object>> Answers() { return new Dictionary<string, Func<object[], object>>(); }

        public static IVegasCOM Vegas(Editor editor, Control uiThread)
        {
            var vegas = Answers();
            vegas["GetProductID"] = a => { a[0] = 1u; return null; };
            vegas["ShowHelp"] = a => 1;
            vegas["CreateProjectCOM"] = a => { a[0] = Project(editor, uiThread); return null; };
            vegas["CreateRendererEnumCOM"] = a => {
                IRendererEnumCOM inner;
                editor.VegasCOM.CreateRendererEnumCOM(out inner);
                var e = Answers();
                e["GetNextInfo"] = b => {
                    if (1 != (int)b[0]) {
                        uint id; Guid guid; string name, ext; uint streams;
                        int r = inner.GetNextInfo((int)b[0], out id, out guid, out name, out ext, out streams);
                        b[1] = id; b[2] = guid; b[3] = name; b[4] = ext; b[5] = streams;
                        return r;
                    }
                    b[1] = MP4RendererID; b[2] = Renderer.CLSID_CSfMCMP4RenderFileClass_2; b[3] = "MP4"; b[4] = "*.mp4";
                    b[5] = (uint)(StreamType.Audio | StreamType.Video);
                    return 0;
                };
                a[0] = HostOverlay.Wrap(inner, e);
                return null;
            };
            vegas["CreateRendererLoadCOM"] = a => {
                IRendererLoadCOM inner;
                editor.VegasCOM.CreateRendererLoadCOM(out inner);
                var l = Answers();
                l["LoadRenderer"] = b => Renderer.CLSID_CSfMCMP4RenderFileClass_2 == (Guid)b[0] ? 0 : inner.LoadRenderer((Guid)b[0]);
                a[0] = HostOverlay.Wrap(inner, l);
                return null;
            };
            return HostOverlay.Wrap<IVegasCOM>(editor.VegasCOM, vegas);
        }

        static IProjectCOM Project(Editor editor, Control uiThread)
        {
            var project = Answers();
            project["CreateRendererCOM"] = a => {
                IRendererCOM inner;
                editor.ProjectCOM.CreateRendererCOM((uint)a[0], out inner);
                if (MP4RendererID == (uint)a[0])
                    inner = MP4(inner);
                a[1] = inner;
                return null;
            };
            project["Render"] = a => {
                RenderArgs args = (RenderArgs)a[0];
                if (((IRenderArgs)args).WaitForIdle) {
                    int status;
                    editor.ProjectCOM.Render(args, out status);
                    a[1] = status;
                } else {
                    uiThread.BeginInvoke(new MethodInvoker(delegate { new RenderEngine(editor, editor.ProjectCOM).Render(args); }));
                    a[1] = (int)RenderStatus.Pending;
                }
                return null;
            };
            return HostOverlay.Wrap<IProjectCOM>(editor.ProjectCOM, project);
        }

        static IRendererCOM MP4(IRendererCOM inner)
        {
            var r = Answers();
            r["GetTemplateCount"] = a => { a[1] = 1 + thePresets.Length; return null; };
            r["GetTemplateCOM"] = a => {
                IRenderTemplateCOM template;
                inner.GetTemplateCOM(RendererCOM.EventListRendererID, 0, out template);
                uint index = (uint)a[1];
                if (0 < index) {
                    var t = Answers();
                    t["GetGuid"] = b => { b[0] = thePresets[index - 1]; return null; };
                    t["GetName"] = b => { b[0] = "Internet preset " + index; return null; };
                    t["GetVideoDataRate"] = b => { b[0] = theRates[index - 1]; return null; };
                    template = HostOverlay.Wrap(template, t);
                }
                a[2] = template;
                return null;
            };
            return HostOverlay.Wrap(inner, r);
        }
    }
}
