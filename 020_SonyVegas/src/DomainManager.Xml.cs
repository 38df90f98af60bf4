using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace Sony.Vegas
{
	/// <summary>
	/// XML message dispatch. A message is a <c>&lt;Top&gt;</c> element whose children name their
	/// receiver: <c>&lt;DomainManager&gt;</c> for the domain manager itself (AddHandler, RemoveHandler)
	/// or the name an <see cref="IXmlMessageHandler"/> was added under; each child element of a
	/// receiver's element is one command handed to it. The editor delivers messages it receives
	/// (its -XMLMESSAGE: option, messages from other processes) through HandleXmlMessage; handlers
	/// queue messages to themselves through PushXmlMessage.
	/// </summary>
	public partial class DomainManager {
		const string XmlMessageSelf = "DomainManager";

		Dictionary<string,IXmlMessageHandler>  myXmlMessageHandlers = new Dictionary<string,IXmlMessageHandler>();
		Queue<string>                          myXmlMessageQueue = new Queue<string>();
		SynchronizationContext                 myXmlMessageContext;

		/// <summary>Adds a handler under a name (replacing one of that name) and attaches it.</summary>
		public void AddXmlMessageHandler(string name, IXmlMessageHandler handler) {
			if (string.IsNullOrEmpty(name) || null == handler)
				throw new ArgumentNullException();
			RemoveXmlMessageHandler(name);
			myXmlMessageHandlers[name] = handler;
			handler.Attach(this);
		}

		public bool RemoveXmlMessageHandler(string name) {
			IXmlMessageHandler      handler;
			if (!myXmlMessageHandlers.TryGetValue(name, out handler))
				return false;
			myXmlMessageHandlers.Remove(name);
			handler.Detach(this);
			return true;
		}

		/// <summary>
		/// Queues a message; it is handled later on the thread that pushed it (through that thread's
		/// message loop), not inside the caller.
		/// </summary>
		public void PushXmlMessage(string xmlMsg) {
			lock (myXmlMessageQueue) {
				myXmlMessageQueue.Enqueue(xmlMsg);
			}
			if (null == myXmlMessageContext)
				myXmlMessageContext = SynchronizationContext.Current ?? new WindowsFormsSynchronizationContext();
			myXmlMessageContext.Post(new SendOrPostCallback(HandleQueuedXmlMessages), null);
		}

		void HandleQueuedXmlMessages(object state) {
			string      xmlMsg;
			lock (myXmlMessageQueue) {
				if (0 == myXmlMessageQueue.Count)
					return;
				xmlMsg = myXmlMessageQueue.Dequeue();
			}
			try {
				HandleXmlMessage(xmlMsg);
			} catch (Exception e) {
				myLog.TraceEvent(TraceEventType.Error, 0, "XML message failed: {0}", e);
			}
		}

		/// <summary>Handles a message now. Receivers with no handler are skipped.</summary>
		public void HandleXmlMessage(string xmlMsg) {
			XmlDocument         doc = new XmlDocument();
			doc.LoadXml(xmlMsg);
			foreach (XmlNode receiver in doc.DocumentElement.ChildNodes) {
				if (!(receiver is XmlElement))
					continue;
				IXmlMessageHandler  handler = null;
				if (receiver.Name != XmlMessageSelf && !myXmlMessageHandlers.TryGetValue(receiver.Name, out handler))
					continue;
				foreach (XmlNode cmd in receiver.ChildNodes) {
					XmlElement          cmdElt = cmd as XmlElement;
					if (null == cmdElt)
						continue;
					if (null == handler)
						HandleDomainManagerMessage(cmdElt);
					else
						handler.MessageReceived(cmdElt);
				}
			}
		}

		void HandleDomainManagerMessage(XmlElement cmdElt) {
			XmlElement          nameElt = cmdElt["Name"];
			switch (cmdElt.Name) {
				case "AddHandler": {
					XmlElement          classElt = cmdElt["Class"];
					XmlElement          asmElt = cmdElt["Assembly"];
					if (null == nameElt || null == classElt || null == asmElt)
						throw new ArgumentException(cmdElt.OuterXml);
					Assembly            asm = Assembly.Load(asmElt.InnerText);
					IXmlMessageHandler  handler = (IXmlMessageHandler)asm.CreateInstance(classElt.InnerText, false);
					if (null == handler)
						throw new TypeLoadException(classElt.InnerText);
					AddXmlMessageHandler(nameElt.InnerText, handler);
					break;
				}
				case "RemoveHandler":
					if (null != nameElt)
						RemoveXmlMessageHandler(nameElt.InnerText);
					break;
				default:
					throw new ArgumentException(cmdElt.OuterXml);
			}
		}
	}
}
