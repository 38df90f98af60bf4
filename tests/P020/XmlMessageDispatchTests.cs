using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml;
using Sony.Vegas;
using Xunit;

namespace Tests.P020
{
    /// <summary>
    /// DomainManager's XML message dispatch (what a render node started by 005's service is driven
    /// by): a handler is added by name from a message, commands go to the handler named by their
    /// parent element, queued messages arrive later. DomainManager allows one instance per
    /// application domain, so each test runs in a domain of its own.
    /// </summary>
    public class XmlMessageDispatchTests
    {
        static string[] RunInNewDomain(CrossAppDomainDelegate body)
        {
            AppDomainSetup setup = new AppDomainSetup();
            setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
            AppDomain domain = AppDomain.CreateDomain("P020Xml", null, setup);
            try {
                domain.DoCallBack(body);
                return (string[])domain.GetData("log");
            } finally {
                AppDomain.Unload(domain);
            }
        }

        static void AddHandlerAndSend()
        {
            DomainManager dm = new DomainManager();
            dm.HandleXmlMessage(
                "<Top><DomainManager><AddHandler><Name>Rec</Name><Class>Tests.P020.RecordingHandler</Class>" +
                "<Assembly>Tests</Assembly></AddHandler></DomainManager>" +
                "<Rec><Init><URL>tcp://127.0.0.1:1</URL></Init><Unload/></Rec><Nobody><Lost/></Nobody></Top>");
            dm.HandleXmlMessage("<Top><DomainManager><RemoveHandler><Name>Rec</Name></RemoveHandler></DomainManager><Rec><AfterRemove/></Rec></Top>");
            AppDomain.CurrentDomain.SetData("log", RecordingHandler.Log.ToArray());
        }

        [Fact]
        public void Added_handler_gets_its_commands_until_removed()
        {
            string[] log = RunInNewDomain(AddHandlerAndSend);
            Assert.Equal(new[] { "attach", "Init:tcp://127.0.0.1:1", "Unload:", "detach" }, log);
        }

        // Runs posted callbacks only when the test pumps it.
        class QueueContext : SynchronizationContext
        {
            readonly Queue<KeyValuePair<SendOrPostCallback, object>> myPosted = new Queue<KeyValuePair<SendOrPostCallback, object>>();
            public override void Post(SendOrPostCallback d, object state) { myPosted.Enqueue(new KeyValuePair<SendOrPostCallback, object>(d, state)); }
            public void Pump() { while (myPosted.Count > 0) { var p = myPosted.Dequeue(); p.Key(p.Value); } }
        }

        static void PushLater()
        {
            DomainManager dm = new DomainManager();
            dm.AddXmlMessageHandler("Rec", new RecordingHandler());
            QueueContext context = new QueueContext();
            SynchronizationContext.SetSynchronizationContext(context);
            dm.PushXmlMessage("<Top><Rec><Unload/></Rec></Top>");
            RecordingHandler.Log.Add("pushed");
            context.Pump();
            AppDomain.CurrentDomain.SetData("log", RecordingHandler.Log.ToArray());
        }

        [Fact]
        public void Pushed_message_is_handled_after_the_push_returns()
        {
            string[] log = RunInNewDomain(PushLater);
            Assert.Equal(new[] { "attach", "pushed", "Unload:" }, log);
        }
    }

    public class RecordingHandler : IXmlMessageHandler
    {
        public static readonly List<string> Log = new List<string>();

        public void Attach(DomainManager manager) { Log.Add("attach"); }
        public void Detach(DomainManager manager) { Log.Add("detach"); }
        public void MessageReceived(XmlElement cmdElt)
        {
            Log.Add(cmdElt.Name + ":" + cmdElt.InnerText);
        }
    }
}
