/*
 * Runs LDAP searches on a dedicated worker thread and provides static helpers for building search
 * filters. LdapWorker keeps a queue guarded by one lock: Enqueue adds a task and pulses, and
 * Consume, on its own thread, first builds the LdapConnection and then waits, dequeues and
 * processes tasks. A QUERY task sends an asynchronous search with a five second timeout. Its
 * callback wraps the response, the caller's context and the elapsed milliseconds in an
 * LdapWorkerResponse and posts it to the parent's dispatcherUpper, and failures are posted the
 * same way. Clear stops the worker by raising isClosing and enqueueing an ENDWORKER task to wake
 * the thread.
 */
using pelvovo.util;
using System;
using System.Collections;
using System.DirectoryServices.Protocols;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Collections.Generic;

namespace pelvovo.ldap
{
    #region LdapWorker
    /// <summary>
    /// A worker is bound to one server, port, TLS flag and credential set, so queries with other
    /// connection data need a different worker; IsAppropriate checks that match.
    /// </summary>
    class LdapWorker : IDisposable
    {
        #region fields
        private Thread worker;
        private LdapProxy parent;
        private readonly object locker = new object();
        private Queue<LdapWorkerTask> queue = new Queue<LdapWorkerTask>();
        private LdapConnection ldapConn;

        private string server;
        private int port;
        private bool ldapTLS;
        private string user;
        private string pw;
        private TimeSpan timeOut;

        /// <summary>
        /// Set by Clear from the caller's thread and read on the worker and callback threads
        /// without the lock, as a stop flag.
        /// </summary>
        private bool isClosing;
        #endregion //fields

        #region public
        public LdapWorker(LdapProxy parent, string server, int port, bool ldapTLS, string user, string pw)
        {
            this.parent = parent;
            this.server = server;
            this.port = port;
            this.ldapTLS = ldapTLS;
            this.user = user;
            this.pw = pw;
            worker = new Thread(Consume);
            worker.Start();
        }

        /// <summary>
        /// A requested port of 0 matches a worker on 389, so a caller that omits the port reuses
        /// it. The server name is compared case-insensitively, while user and pw must match
        /// exactly.
        /// </summary>
        internal bool IsAppropriate(string server, ulong port, string user, string pw)
        {
            if ((0 == port) && (389 == this.port))
                port = 389L;
            if (String.Equals(this.server, server, StringComparison.CurrentCultureIgnoreCase)
                && (this.port == (int)port)
                && String.Equals(this.user, user)
                && String.Equals(this.pw, pw)
                )
                return true;
            return false;
        }

        public void Dispose()
        {
        }
        #endregion //public

        #region queue handling
        internal void Enqueue(LdapWorkerTask task)
        {
            lock (locker)
            {
                queue.Enqueue(task);
                // Wakes the worker if it is blocked in TryWaitQueue.
                Monitor.Pulse(locker);
            }
        }

        internal LdapWorkerTask Dequeue()
        {
            LdapWorkerTask task = null;
            lock (locker)
            {
                if (0 < queue.Count)
                {
                    task = queue.Dequeue();
                }
                // Pulses even when nothing was taken, which wakes at most one waiter in
                // TryWaitQueue, which then rechecks.
                Monitor.Pulse(locker);
            }
            return task;
        }

        /// <summary>
        /// The flag is raised before the queue is emptied, so Consume stops at its next check no
        /// matter which task it dequeues.
        /// </summary>
        internal void Clear()
        {
            isClosing = true;
            ClearQueue();
            // An empty queue would leave the worker waiting forever, so this sentinel wakes it to
            // see isClosing.
            Enqueue(new LdapWorkerTask());
        }

        private void ClearQueue()
        {
            lock (locker)
            {
                if (0 < queue.Count)
                {
                    queue.Clear();
                }
                Monitor.Pulse(locker);
            }
        }

        /// <summary>
        /// The count check and Wait run under the same lock as Enqueue, so a pulse cannot fall
        /// between them; the worker waits only if the queue is really empty.
        /// </summary>
        private void TryWaitQueue()
        {
            lock (locker)
            {
                if( 0 >= queue.Count)
                {
                    Monitor.Wait(locker);
                }
            }
        }

        /// <summary>
        /// The connection is created here on the worker thread, and with AutoBind the bind with
        /// Basic credentials happens on the first request, not at construction.
        /// </summary>
        private void Consume()
        {
            LdapDirectoryIdentifier serverIdentifier = new LdapDirectoryIdentifier(server, port);
            NetworkCredential credentials = new NetworkCredential(user, pw);
            this.ldapConn = new LdapConnection(serverIdentifier, credentials, AuthType.Basic);
            this.ldapConn.Credential = credentials;
            this.ldapConn.AuthType = AuthType.Basic;
            this.ldapConn.AutoBind = true;
            this.ldapConn.SessionOptions.AutoReconnect = true;
            this.ldapConn.SessionOptions.ProtocolVersion = 3;
            this.ldapConn.SessionOptions.ReferralChasing = ReferralChasingOptions.None;
            // SSL and the certificate callback are switched on only when TLS was requested;
            // otherwise the connection is plain.
            if (ldapTLS)
            {
                this.ldapConn.SessionOptions.VerifyServerCertificate = new VerifyServerCertificateCallback(VerifyCertificate);
                this.ldapConn.SessionOptions.SecureSocketLayer = true;
            }

            timeOut = new TimeSpan(0, 0, 0, 5, 0);
            while (true)
            {
                LdapWorkerTask task = null;
                // Wait can return after a pulse from Dequeue or ClearQueue with nothing queued, so
                // the worker loops until it gets a task.
                while (null == task)
                {
                    this.TryWaitQueue();
                    task = Dequeue();
                    // Checked after Dequeue, so a task taken while closing is dropped without
                    // being processed.
                    if (isClosing)
                    {
                        Close();
                        return;
                    }
                }
                if (null != task)
                {
                    if (LdapWorkerTask.TASK.ENDWORKER == task.task)
                    {
                        Close();
                        return;
                    }
                    ProcessTask(task);
                }
            }  
        }

        /// <summary>
        /// A missing certificate is rejected; otherwise the result is whether X509Chain can build a
        /// chain for it under its default policy.
        /// </summary>
        private bool VerifyCertificate(LdapConnection ldapConn, X509Certificate certificate)
        {
            if (null == certificate)
                return false;
            X509Chain chain = new X509Chain();
            return chain.Build(new X509Certificate2(certificate));
        }

        /// <summary>
        /// Only QUERY tasks do work. Every task's data is cleared afterwards, dropping references
        /// to its attributes and context.
        /// </summary>
        private void ProcessTask(LdapWorkerTask task)
        {
            switch (task.task)
            {
                case LdapWorkerTask.TASK.QUERY:
                    Query(task.baseDN, task.filter, task.attrs, task.sizeLimit, task.userContext);
                    break;
                default:
                    break;
            }
            task.Clear();
        }

        /// <summary>
        /// Returns as soon as the request is sent; the response is handled later in
        /// llSearchReqCallback. LdapLLContext wraps userContext and starts the timer at send time.
        /// </summary>
        public void Query(string baseDN, string filter, string[] attrs, ulong sizeLimit, object userContext)
        {
            try
            {
                if (isClosing)
                    return;

                SearchRequest req = new SearchRequest(baseDN, filter, SearchScope.Subtree, attrs);
                req.SizeLimit = (int)sizeLimit;
                ldapConn.BeginSendRequest(req, timeOut, PartialResultProcessing.NoPartialResultSupport, new AsyncCallback(llSearchReqCallback), new LdapLLContext(userContext));
            }
            catch (Exception exc)
            {
                // Non-LDAP exceptions are traced with code -1 and an empty server message.
                LdapException lexc = exc as LdapException;
                int code = (null != lexc) ? lexc.ErrorCode : -1;
                String srvmsg = (null != lexc) ? lexc.ServerErrorMessage : "";

                // After a failed send, every pending query is dropped as well.
                ClearQueue();
                Tracer.WriteLine("LdapWorker Query Exception={0} err-code={1} srv-msg='{2}'", exc.Message, code, srvmsg);
                SendWarning(exc);
            }
        }

        /// <summary>
        /// The warning goes through the parent's dispatcherUpper instead of being raised on the
        /// worker thread. Nothing is sent once Close has cleared parent.
        /// </summary>
        private void SendWarning(Exception exc)
        {
            if ((null != parent) && (null != parent.parent))
            {
                SendOrPostCallback cb = new SendOrPostCallback(parent.LogWarning);
                parent.parent.dispatcherUpper.Post(cb, exc);
            }
        }

        private void llSearchReqCallback(IAsyncResult result)
        {
            // parent is copied because Close may null it from the worker thread while this
            // callback runs.
            LdapProxy owner = parent;
            try
            {
                // On shutdown, the callback returns before EndSendRequest and delivers nothing.
                if (isClosing || (null == owner))
                {
                    return;
                }

                LdapLLContext llCtx = (null != result) ? result.AsyncState as LdapLLContext : null;
                // If AsyncState is not an LdapLLContext it is passed on as it is, and the time
                // stays 0.
                object responseToken
                    = null != llCtx ? llCtx.userContext : result.AsyncState;
                double reqTimeMS = 0.0;
                if (null != llCtx)
                {
                    llCtx.End();
                    reqTimeMS = llCtx.span.TotalMilliseconds;
                }

                // EndSendRequest reports a failed or timed-out search by throwing, which leads to
                // the catch below and WorkerResponseException rather than a response.
                SearchResponse resp = ldapConn.EndSendRequest(result) as SearchResponse;
                SendOrPostCallback cb = new SendOrPostCallback(owner.WorkerResponseCallback);
                owner.parent.dispatcherUpper.Post(cb, new LdapWorkerResponse(resp, responseToken, reqTimeMS));
            }
            catch (Exception exc)
            {
                string dirOpExcInfo = EvaluateDirectoryOperationException(exc);
                string info = String.Format("LdapWorker Exception='{0}'", exc.Message);
                if (null != dirOpExcInfo)
                    info += dirOpExcInfo;
                Tracer.WriteLine(info);
                if (null == owner)
                    return;
                SendOrPostCallback cb = new SendOrPostCallback(owner.WorkerResponseException);
                owner.parent.dispatcherUpper.Post(cb, exc);
            }
        }

        /// <summary>
        /// Returns the server's error text for a DirectoryOperationException that carries a
        /// response, formatted on a new line, or null otherwise; any failure while reading it also
        /// gives null.
        /// </summary>
        private string EvaluateDirectoryOperationException(Exception exc)
        {
            try
            {
                DirectoryOperationException doEx = exc as DirectoryOperationException;
                string supMsg = ((null != doEx) && (null != doEx.Response)) ? doEx.Response.ErrorMessage : null;
                if (null != supMsg)
                {
                    supMsg = String.Format(" DirectoryMsg:\r\n'{0}'", supMsg);
                }
                return supMsg;
            }
            catch { }
            return null;
        }
        #endregion //queue handling

        /// <summary>
        /// Only drops the parent link, which cancels any later posts from callbacks and warnings.
        /// </summary>
        private void Close()
        {
            parent = null;
        }
    }//class

    /// <summary>
    /// A queued unit of work, either a search with its parameters or the ENDWORKER sentinel.
    /// </summary>
    class LdapWorkerTask
    {
        #region enums
        internal enum TASK
        {
            UNKNOWN,
            ENDWORKER,
            QUERY
        }
        #endregion //enums


        #region fields
        internal TASK task;
        internal string baseDN;
        internal string filter;
        internal string[] attrs;
        internal ulong sizeLimit;
        internal object userContext;
        #endregion //fields

        #region public
        public LdapWorkerTask(string baseDN, string filter, string[] attrs, ulong sizeLimit, object userContext)
        {
            this.baseDN = baseDN;
            this.filter = filter;
            this.attrs = attrs;
            this.sizeLimit = sizeLimit;
            this.userContext = userContext;
            this.task = TASK.QUERY;
        }

        /// <summary>
        /// Creates the sentinel that makes Consume close and leave its loop.
        /// </summary>
        public LdapWorkerTask()
        {
            this.task = TASK.ENDWORKER;
        }

        /// <summary>
        /// Clears the data but not task, so the type stays readable.
        /// </summary>
        internal void Clear()
        {
            baseDN = null;
            filter = null;
            attrs = null;
            sizeLimit = 0;
            userContext = null;
        }
        #endregion //public
    }//class

    /// <summary>
    /// What the worker posts back to the parent: the search response, the caller's context and the
    /// round trip time.
    /// </summary>
    class LdapWorkerResponse
    {
        #region fields
        internal SearchResponse response;
        internal object userState;
        internal double reqTimeMS;
        #endregion //fields

        #region public
        public LdapWorkerResponse(SearchResponse response, object userState, double reqTimeMS)
        {
            this.response = response;
            this.userState = userState;
            this.reqTimeMS = reqTimeMS;
        }

        internal void Clear()
        {
            response = null;
            userState = null;
        }
        #endregion //public
    }//class

    /// <summary>
    /// Measures wall-clock time from sending a request to its callback: span stays zero until End
    /// runs, so End sets it, for example to 250 ms when the callback arrives a quarter second after
    /// the send.
    /// </summary>
    class LdapLLContext {
        internal object userContext;
        internal TimeSpan span;
        private DateTime start;
        private DateTime end;

        public LdapLLContext(object userContext) {
            this.userContext = userContext;
            this.start = DateTime.Now;
        }

        internal void End() {
            this.end = DateTime.Now;
            this.span = end - start;
        }
    }

    /// <summary>
    /// Public entry points for the library: the factory and config methods forward to Ldap, and the
    /// rest build and check filter text.
    /// </summary>
    public static class ILdapUtil
    {
        #region public
        public static ILdap Create(ILdapGui gui)
        {
            return Ldap.Create(gui);
        }

        public static ILdapConfig ConfigFromXml(string xml)
        {
            return Ldap.ConfigFromXml(xml);
        }

        public static string XmlFromAttrs(string server, bool ldapTLS, string user, string password, string baseDN, string numberAttrs, string nameAttrs, string displayAttrs,
            string detailAttrs, string dlCC, string dlAC, string dlCol, string dlNTP, string dlITP, string filter, string dlSubscribers)
        {
            return Ldap.XmlFromAttrs(server, ldapTLS, user, password, baseDN, numberAttrs, nameAttrs, displayAttrs, detailAttrs, dlCC, dlAC, dlCol, dlNTP, dlITP, filter, dlSubscribers);
        }


        /// <summary>
        /// Only a rough shape test: after trimming, the text must start with "(", end with ")",
        /// contain "=" and have equal counts of each bracket; order is not checked. "(cn=a)"
        /// passes, "(&amp;(cn=a)" fails with 2 against 1, and "(a)" fails for lacking "=".
        /// </summary>
        public static bool LooksLikeLDAPFilter(string s)
        {
            if (null == s)
            {
                return false;
            }

            string filter = s.Trim();
            if (!string.IsNullOrEmpty(filter) && filter.StartsWith("(") && filter.EndsWith(")") && filter.Contains("="))
            {
                int opened = 0;
                int closed = 0;
                for (int i = 0; i < filter.Length; i++)
                {
                    if ('(' == filter[i])
                    {
                        opened++;
                    }
                    else if (')' == filter[i])
                    {
                        closed++;
                    }
                }
                return opened == closed;
            }
            return false;
        }

        /// <summary>
        /// Returns null for a null or empty value. Otherwise the value is escaped, "*" is appended
        /// for a prefix match, and the enum name becomes the attribute: (cn, "a*b", true) gives
        /// "(cn=a\2Ab*)".
        /// </summary>
        public static string MakeFilterTerm(ILdapAttribute attrType, string attrVal, bool subStringFinal)
        {
            if (string.IsNullOrEmpty(attrVal))
            {
                return null;
            }

            String filter = null;

            attrVal = EscapeAttributValue(attrVal, false);
            if (subStringFinal)
            {
                attrVal += "*";
            }

            filter = String.Format("({0}={1})", attrType, attrVal);

            return filter;
        }

        public static string EscapeAttributValue(string attrVal, bool skipAsterisk)
        {
            // Backslash is escaped first; doing it later would escape the backslashes inserted for
            // the other characters again.
            attrVal = attrVal.Replace(@"\", @"\5C");
            // skipAsterisk keeps "*" as a wildcard, for callers whose values already contain
            // deliberate wildcards.
            if(!skipAsterisk)
                attrVal = attrVal.Replace(@"*", @"\2A");
            attrVal = attrVal.Replace("(", @"\28");
            attrVal = attrVal.Replace(")", @"\29");
            attrVal = attrVal.Replace("=", @"\3D");
            return attrVal;
        }
        #endregion //public
    }
    #endregion //LdapWorker

}
