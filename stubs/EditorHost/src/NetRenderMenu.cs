// Stands in for the native editor's start of part 005's network render dialog (File > Network
// Render...): the editor added 005's NetRenderFSM as its "NetRender" XML message handler and handed
// the project's render arguments (INetRenderDialogArgs) to its IShowNetRenderDialog. The arguments
// are those of Render As: the whole project, the Event List renderer and its template.
using System;
using System.Reflection;
using System.Runtime.InteropServices.ComTypes;
using Sony.Vegas;

namespace EditorHost
{
    public class NetRenderDialogArgs : HostObject, INetRenderDialogArgs
    {
        readonly string myOutputFile;
        readonly long myLength;

        public NetRenderDialogArgs(string outputFile, long lengthNanos)
        {
            myOutputFile = outputFile;
            myLength = lengthNanos;
        }

        public string OutputFile { get { return myOutputFile; } }
        public long StartNanos { get { return 0; } }
        public long LengthNanos { get { return myLength; } }
        public bool IncludeMarkers { get { return false; } }
        public bool UseChannelMapping { get { return false; } }
        public Guid FinalRendererGuid { get { return RendererCOM.EventListRendererGuid; } }
        public Guid SegmentRendererGuid { get { return RendererCOM.EventListRendererGuid; } }
        public StreamType SaveType { get { return StreamType.Audio | StreamType.Video; } }
        public void GetTemplateData(out IStream iStream, out uint numBytes) { new RenderTemplateCOM().GetTemplateData(out iStream, out numBytes); }
    }

    public static class NetRenderMenu
    {
        // One handler a domain: it configures the remoting client when it is attached.
        static IShowNetRenderDialog theHandler;

        /// <summary>Shows the dialog for the project; what stops the job is written to the log.</summary>
        public static void Show(Editor editor, string outputFile)
        {
            try {
                if (null == theHandler) {
                    object fsm = Assembly.Load("Sony.Vegas.NetRender").CreateInstance("Sony.Vegas.NetRender.NetRenderFSM");
                    editor.DomainManager.AddXmlMessageHandler("NetRender", (IXmlMessageHandler)fsm);
                    theHandler = (IShowNetRenderDialog)fsm;
                }
                theHandler.ShowNetRenderDialog(new NetRenderDialogArgs(outputFile, editor.Project.Length));
            } catch (Exception e) {
                editor.Write("network render: {0}", e.Message);
            }
        }
    }
}
