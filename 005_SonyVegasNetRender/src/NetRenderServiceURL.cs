/*
 * Holds the parts of a remoting endpoint (scheme, host, port and path) and builds a connection URL
 * from them. Each setter validates its part on assignment, and FromString parses a flat string by
 * passing its pieces through those setters. ToURL resolves the host to an IP address on first use
 * and caches it in Address. Equality, hashing and GetService all work on that resolved form, so
 * each may block on DNS. ToString instead shows the lowercased host name without resolving.
 */
using System;
using System.Net;

namespace Sony.Vegas.NetRender {
    /// <summary>
    /// This is a marshalled versus whether the url was constructed from a flat string
    /// ipaddress is only filled in if marshalled which means we can't be sure it's filled
    /// in.  If not it is IPAddress.None and we can construct it from the hostname
    /// </summary>
    [Serializable]
    public class NetRenderServiceURL {

        /// <summary>
        /// Stays the IPAddress.None instance until ResolveIP fills it; ResolveIP tests for that
        /// exact instance by reference.
        /// </summary>
        private IPAddress myAddress = IPAddress.None;
        private string myMethod = null;
        private string myHostName = null;
        private int myPort;
        private string myURI;

        /// <summary>
        /// Fetches a localized message template through RC.
        /// </summary>
        private static string LRZ(string rezName)
        {
            return RC.LRZ(rezName);
        }

        public String Method {

            get {
                return myMethod;
            }
            set
            {
                if (value == null)
                {
                    throw (new ArgumentNullException());
                }
                // Only the lowercase strings "tcp" and "http" pass, so "TCP" is rejected even
                // though ToURL lowercases the method later.
                switch (value)
                {
                    case "tcp":
                    case "http":
                        myMethod = value;
                        break;
                    default:
                        throw (new ArgumentException(string.Format(LRZ("ExInvalidURLMethod"), value)));
                }
            }
        }

        public String HostName {
            get {
                return myHostName;
            }
            set {
                if (String.IsNullOrEmpty(value))
                {
                    throw (new IllegalHostNameException(LRZ("ExEmptyHostName")));
                }
                if (value.Length > 255)
                {
                    throw (new IllegalHostNameException(String.Format(LRZ("ExHostNameTooLong"), value)));
                }
                // Accepts what char.IsLetterOrDigit accepts, so non-ASCII letters pass too, plus
                // '.', '-' and '_'. For example "render-01.local" passes and "render 01" fails on
                // the space; a colon also fails, so an IPv6 literal cannot be given as the host
                // name.
                foreach (char ch in value)
                {
                    if (!(char.IsLetterOrDigit(ch) || ch=='.' || ch=='-' || ch=='_'))
                    {
                        throw (new IllegalHostNameException(String.Format(LRZ("ExBadCharInHostName"), ch)));
                    }
                }
                myHostName = value;
            }
        }

        public int Port {
            get {
                return myPort;
            }
            set
            {
                // Ports below 1024 are refused as well as those above 65535; for example 80 throws
                // and 8080 is kept.
                if (value < 1024 || value > 65535)
                {
                    throw (new NetRenderServiceException(String.Format(LRZ("ExBadPortSetting"), value)));
                }
                myPort = value;
            }
        }

        public String URI {
            get {
                return myURI;
            }
            set {
                myURI = value;
            }
        }

        /// <summary>
        /// Setting any value other than the IPAddress.None instance makes ResolveIP skip DNS, and
        /// ToURL then uses that address as is.
        /// </summary>
        public IPAddress Address
        {
            get { return myAddress; }
            set { myAddress = value; }
        }

        /// <summary>
        /// Activator.GetObject only builds a remoting proxy and does not contact the server, so
        /// connection failures surface on the first call through the proxy.
        /// </summary>
        public NetRenderService GetService()
        {
            string url = ToURL();
            return (NetRenderService)Activator.GetObject(typeof(NetRenderService), url);
        }

        /// <summary>
        /// Hashes the resolved URL to stay consistent with Equals; the first call may block on DNS.
        /// </summary>
        public override int GetHashCode()
        {
            string url = ToURL();
            return url.GetHashCode();
        }

        public override bool Equals(Object other)
        {
            NetRenderServiceURL otherU = other as NetRenderServiceURL;
            if (otherU == null)
            {
                return false;
            }
            // Compares resolved URLs, so a host name and its dotted IP address compare equal, and
            // scheme and path match regardless of case.
            return ToURL() == otherU.ToURL();
        }

        public override string ToString()
        {
            return String.Format(
                "{0}://{1}:{2}/{3}",
                myMethod,
                myHostName.ToLower(),
                myPort,
                myURI);
        }

        ///
        /// ToURL resolves the IP address if needed this is a
        /// blocking operation where .Net will call or try to 
        /// call (hangs) a DNS server to convert hostname
        /// to IP address
        /// 
        public string ToURL()
        {
            ResolveIP();
            return String.Format(
                "{0}://{1}:{2}/{3}",
                myMethod.ToLower(),
                myAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6 ? "[" + myAddress + "]" : myAddress.ToString(),
                myPort,
                myURI.ToLower());
        }

        /// <summary>
        /// Any exception from UriBuilder becomes IllegalURLException, while a bad scheme, host or
        /// port throws from the matching setter; a string without a scheme is treated by UriBuilder
        /// as http.
        /// </summary>
        public static NetRenderServiceURL FromString(string flatURL, int defaultPort )
        {
            UriBuilder url;
            try
            {
                url = new UriBuilder(flatURL);
            }
            catch
            {
                throw (new IllegalURLException(String.Format(LRZ("ExBadNetRednerServiceURL"), flatURL)));
            }
            // UriBuilder reports -1 or the scheme's default port when the text names no port, so the caller's default is used.
            if (-1 == url.Port || url.Uri.IsDefaultPort)
            {
                url.Port = defaultPort;
            }
            NetRenderServiceURL f = new NetRenderServiceURL();
            f.Method = url.Scheme;
            f.HostName = url.Host;
            f.Port = url.Port;
            // Drops the leading '/', so "/Service" is stored as "Service"; a URL with no path
            // leaves URI empty.
            f.URI= url.Path.Substring(1);
            return f;
        }
        public void ResolveIP()
        {
            // Returns at once when an address is already held, so DNS runs at most once per
            // instance unless Address is reset to IPAddress.None.
            if (!Object.ReferenceEquals(IPAddress.None, myAddress))
            {
                return;
            }
            try
            {
                // A host name that is already an IP literal parses without any DNS lookup.
                myAddress = IPAddress.Parse(myHostName);
            }
            catch (FormatException)
            {
                // This is a blocking DNS lookup, and its own exceptions, such as SocketException
                // for an unknown host, pass to the caller.
                IPHostEntry ipdns = System.Net.Dns.GetHostEntry(myHostName);
                IPAddress[] addys = ipdns.AddressList;
                if (addys.Length == 0)
                {
                    throw (new NetRenderServiceException(string.Format(LRZ("ExFailResolveHost"), myHostName )));
                }
                // Keeps the first address returned, which may be IPv4 or IPv6 depending on the
                // order the resolver gives.
                myAddress = addys[0];
            }
        }
    }
}
