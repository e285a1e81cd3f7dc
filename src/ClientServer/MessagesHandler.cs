/*
 * Sends and receives tag-framed JSON messages over TCP sockets and manages per-socket lifetimes,
 * UI callbacks and shutdown. Outgoing messages go into a blocking queue per destination id, which
 * StartSending creates; a pool task drains each queue and writes start tag, JSON and end tag as
 * UTF-8. Each listened socket gets a polling task that decodes bytes, splits out complete frames
 * and hands each Message to the subclass through a gate that counts in-flight handlers.
 * StopAllNetworking sets a shutdown flag, cancels every token, closes sockets and stops the gate,
 * so callers can await the handlers already running.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Managers.UiManager;
using Newtonsoft.Json;
using UiUtils;
using Utils;

namespace ClientServer
{
    public abstract class MessagesHandler
    {
        /// <summary>
        /// ParseMessages cuts each frame at the first end tag after a start tag, so the serialized
        /// JSON must not contain the end tag text.
        /// </summary>
        public static readonly string MessageStartTag = "<ClassiJeu>";
        public static readonly string MessageEndTag = "</ClassiJeu>";

        /// <summary>
        /// An int so it can be set with Interlocked.Exchange and read with Volatile.Read; 0 means
        /// running and 1 means shutdown requested. Nothing in this class sets it back to 0.
        /// </summary>
        private int isNetworkShutdownRequested;

        /// <summary>
        /// Holds UI actions while no UI manager is set, or after they hit a destroyed Unity object;
        /// SetOnlineUiManager reposts them.
        /// </summary>
        private ConcurrentQueue<Action> PendingUiActions { get; } = new ConcurrentQueue<Action>();

        private object UiActionsLock { get; } = new object();

        public abstract string Id { get; }

        protected abstract void MessageReceived(Socket srcSocket, Message message);

        /// <summary>
        /// One cancellation source per listened socket, created by StartListening and removed and
        /// disposed by StopListening.
        /// </summary>
        private ConcurrentDictionary<Socket, CancellationTokenSource> ListeningTokens { get; } =
            new ConcurrentDictionary<Socket, CancellationTokenSource>();

        /// <summary>
        /// Cancelled only by StopAllNetworking; SendMessage registers on it to close the socket,
        /// which interrupts a send in progress.
        /// </summary>
        private CancellationTokenSource NetworkShutdownTokenSource { get; } = new CancellationTokenSource();

        private object MessageProcessingLock { get; } = new object();

        /// <summary>
        /// Completed once incoming processing is stopped and no handler is still running.
        /// RunContinuationsAsynchronously stops awaiters from running inline while TrySetResult is
        /// called under MessageProcessingLock.
        /// </summary>
        private TaskCompletionSource<bool> MessageProcessingStopped { get; } =
            new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        protected CommonUiManager OnlineUiManager { get; set; }
        /// <summary>
        /// Subclasses return false to make UI actions be discarded instead of run or queued.
        /// </summary>
        protected virtual bool IsUiSessionCurrent => true;

        protected PayloadHelper PayloadHelper { get; }
        public bool IsLocal { get; }

        protected long TotalBytesSent { get; set; }
        protected long TotalBytesReceived { get; set; }
        protected bool IsNetworkShutdownRequested => Volatile.Read(ref isNetworkShutdownRequested) != 0;
        /// <summary>
        /// Guarded by MessageProcessingLock; counts actions currently inside TryRunIncomingAction.
        /// </summary>
        private int ActiveMessageProcessingCount { get; set; }
        private bool IsMessageProcessingStopped { get; set; }

        /// <summary>
        /// Entry point for messages delivered in-process: there is no raw text, so the payload is
        /// re-serialized just for the log, and MessageReceived gets a null socket. After processing
        /// stops, the message is dropped silently.
        /// </summary>
        public void LocalMessageReceived(Message message)
        {
            TryRunIncomingAction(() =>
            {
                if (message.MessageType != MessageType.KEEP_ALIVE)
                {
                    string payload = message.Payload != null ? JsonConvert.SerializeObject(message.Payload) : "";
                    LogMessageReceived(Id, message.SenderId, message.MessageId, message.MessageType, payload);
                }

                MessageReceived(null, message);
            });
        }

        /// <summary>
        /// Gate for every incoming handler. Returns false without running once processing is
        /// stopped; otherwise the action counts as in flight for its whole run. Exceptions from the
        /// action propagate, but the count is still restored first.
        /// </summary>
        private bool TryRunIncomingAction(Action action)
        {
            lock (MessageProcessingLock)
            {
                if (IsMessageProcessingStopped)
                {
                    return false;
                }

                ActiveMessageProcessingCount++;
            }

            try
            {
                action();
                return true;
            }
            finally
            {
                lock (MessageProcessingLock)
                {
                    ActiveMessageProcessingCount--;
                    if (IsMessageProcessingStopped && ActiveMessageProcessingCount == 0)
                    {
                        // Stop arrived while this action ran and it was the last one, so awaiters
                        // of the stop task are released now.
                        MessageProcessingStopped.TrySetResult(true);
                    }
                }
            }
        }

        /// <summary>
        /// Idempotent: every call returns the same task, already complete if nothing is running.
        /// From now on TryRunIncomingAction rejects new work.
        /// </summary>
        protected Task StopIncomingMessageProcessing()
        {
            lock (MessageProcessingLock)
            {
                IsMessageProcessingStopped = true;
                if (ActiveMessageProcessingCount == 0)
                {
                    MessageProcessingStopped.TrySetResult(true);
                }

                return MessageProcessingStopped.Task;
            }
        }

        /// <summary>
        /// Also closes sockets and cancels queues; the task completes when the handlers already
        /// running have finished.
        /// </summary>
        protected Task StopNetworkingAndDrainIncomingMessages()
        {
            StopAllNetworking();
            return MessageProcessingStopped.Task;
        }

        /// <summary>
        /// Deep copy by a JSON round trip, so anything the payload does not serialize is lost in
        /// the copy.
        /// </summary>
        protected static Message CloneMessage(Message message, PayloadHelper payloadHelper)
        {
            return MessageJson.From(MessageJson.GetJson(message), payloadHelper);
        }

        /// <summary>
        /// Keyed by destination id; first is the worker's cancellation source and second the queue
        /// it drains. StartSending adds entries and the worker removes its own when it ends.
        /// </summary>
        private ConcurrentDictionary<string, Pair<CancellationTokenSource, BlockingCollection<MessageToSend>>>
            MessagesSendingQueue { get; } =
            new ConcurrentDictionary<string, Pair<CancellationTokenSource, BlockingCollection<MessageToSend>>>();

        private class MessageToSend
        {
            public Socket Socket { get; }
            public Message Message { get; }
            public string DstId { get; }

            public MessageToSend(Socket socket, Message message, string dstId)
            {
                Socket = socket;
                Message = message;
                DstId = dstId;
            }
        }

        protected MessagesHandler(CommonUiManager onlineUiManager, PayloadHelper payloadHelper, bool isLocal)
        {
            SetOnlineUiManager(onlineUiManager);
            PayloadHelper = payloadHelper;
            IsLocal = isLocal;
        }

        protected LocalDispatcher LocalDispatcher { get; private set; }

        /// <summary>
        /// Each call creates a new dispatcher; StopLocalDispatch only reaches the latest one.
        /// </summary>
        protected void StartLocalDispatch()
        {
            LocalDispatcher = new LocalDispatcher();
            LocalDispatcher.StartLocalDispatch();
        }

        public void StopLocalDispatch()
        {
            LocalDispatcher?.StopLocalDispatch();
        }

        /// <summary>
        /// The manager is swapped under UiActionsLock so TryStoreUiAction sees either the old or
        /// the new value. The flush runs outside the lock. Passing null just makes later actions
        /// queue.
        /// </summary>
        public void SetOnlineUiManager(CommonUiManager onlineUiManager)
        {
            bool hasOnlineUiManager;
            lock (UiActionsLock)
            {
                OnlineUiManager = onlineUiManager;
                hasOnlineUiManager = onlineUiManager != null;
            }

            if (hasOnlineUiManager)
            {
                FlushPendingUiActions();
            }
        }

        /// <summary>
        /// Usable from any thread. With no manager the action is stored; otherwise it is posted to
        /// UiDispatcher and the manager is checked again when it runs, since it may have been
        /// cleared meanwhile.
        /// </summary>
        protected void EnqueueUiAction(Action action)
        {
            if (action == null)
            {
                return;
            }

            if (TryStoreUiAction(action))
            {
                return;
            }

            UiDispatcher.Enqueue(() => ExecuteUiActionOrStore(action));
        }

        /// <summary>
        /// Runs on the calling thread immediately, without UiDispatcher, unless it is stored or
        /// dropped first.
        /// </summary>
        protected void RunUiAction(Action action)
        {
            if (action == null)
            {
                return;
            }

            ExecuteUiActionOrStore(action);
        }

        /// <summary>
        /// True means the caller must not run the action: it was discarded because the session is
        /// not current, or queued because no manager is set. False means run it now.
        /// </summary>
        private bool TryStoreUiAction(Action action)
        {
            lock (UiActionsLock)
            {
                if (!IsUiSessionCurrent)
                {
                    return true;
                }

                if (OnlineUiManager == null)
                {
                    PendingUiActions.Enqueue(action);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Unity throws MissingReferenceException when a destroyed object is used. Such an action
        /// is requeued for the next manager; any other exception propagates.
        /// </summary>
        private void ExecuteUiActionOrStore(Action action)
        {
            if (TryStoreUiAction(action))
            {
                return;
            }

            try
            {
                action();
            }
            catch (UnityEngine.MissingReferenceException)
            {
                // Requeued only if the session is still current. A flushed action restarts from
                // the beginning, so steps done before the exception run again.
                lock (UiActionsLock)
                {
                    if (IsUiSessionCurrent)
                    {
                        PendingUiActions.Enqueue(action);
                    }
                }
            }
        }

        /// <summary>
        /// Each action goes back through ExecuteUiActionOrStore, so if the manager is gone again by
        /// the time it runs it is stored again.
        /// </summary>
        private void FlushPendingUiActions()
        {
            while (PendingUiActions.TryDequeue(out Action action))
            {
                UiDispatcher.Enqueue(() => ExecuteUiActionOrStore(action));
            }
        }

        /// <summary>
        /// Only routes to a queue that StartSending created for dstId; a null socket drops the
        /// message. A missing queue is logged unless shutdown is under way.
        /// </summary>
        protected virtual void AddMessageToQueue(Socket socket, Message message, string dstId)
        {
            if (IsNetworkShutdownRequested)
            {
                return;
            }

            if (socket != null)
            {
                var action = new MessageToSend(socket, message, dstId);
                if (MessagesSendingQueue.TryGetValue(dstId, out var separatedMessage))
                {
                    try
                    {
                        // Throws InvalidOperationException once CompleteAdding was called; it is
                        // swallowed only when shutdown or this queue's cancellation explains it,
                        // and propagates otherwise.
                        separatedMessage.second.TryAdd(action);
                    }
                    catch (InvalidOperationException) when (IsNetworkShutdownRequested ||
                                                            separatedMessage.first.IsCancellationRequested)
                    {
                    }
                }
                else if (!IsNetworkShutdownRequested)
                {
                    Logger.LogError("CLASSIC ERROR | MessagesSendingQueue should contain key '" + dstId + "'");
                }
            }
        }

        /// <summary>
        /// A null dstId cancels every queue. Cancelling ends the worker's consuming loop and,
        /// through SendMessage's registration, closes the socket of an in-flight send.
        /// CompleteAdding makes later adds throw. Entries are left for each worker to remove.
        /// </summary>
        protected void CancelMessageSending(string dstId)
        {
            if (dstId != null)
            {
                if (MessagesSendingQueue.TryGetValue(dstId, out var separatedQueue))
                {
                    separatedQueue.first.Cancel();
                    try
                    {
                        // Throws if the collection was already disposed; ignored because the
                        // cancel above is enough.
                        separatedQueue.second.CompleteAdding();
                    }
                    catch
                    {
                    }

                    Logger.Log("CLASSIC | Cancelling sending queue for player " + dstId);
                }
            }
            else
            {
                Logger.Log("CLASSIC | Cancelling sending queue for players " +
                           string.Join(", ", MessagesSendingQueue.Keys));
                foreach (KeyValuePair<string, Pair<CancellationTokenSource, BlockingCollection<MessageToSend>>> queue in
                         MessagesSendingQueue)
                {
                    try
                    {
                        queue.Value.first.Cancel();
                    }
                    catch
                    {
                    }

                    try
                    {
                        queue.Value.second.CompleteAdding();
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Must run before AddMessageToQueue for dstId. Starts one worker that sends that
        /// destination's messages in order, one at a time.
        /// </summary>
        protected void StartSending(string dstId)
        {
            if (IsNetworkShutdownRequested)
            {
                return;
            }

            Logger.Log("Start sending to " + dstId);
            BlockingCollection<MessageToSend> queue = new BlockingCollection<MessageToSend>();
            var sendingCts = new CancellationTokenSource();
            CancellationToken sendingMessagesToken = sendingCts.Token;
            // The old entry is replaced without being cancelled; its worker keeps its own token,
            // and the identity check in its finally stops it from removing the new entry.
            if (MessagesSendingQueue.ContainsKey(dstId))
            {
                Logger.LogError("CLASSIC ERROR | " + dstId + " exists yet in queue");
                MessagesSendingQueue.TryRemove(dstId, out _);
            }

            // Fails only if another thread added the same key between the removal above and here.
            if (MessagesSendingQueue.TryAdd(dstId,
                    new Pair<CancellationTokenSource, BlockingCollection<MessageToSend>>(sendingCts, queue)))
            {
                // StopAllNetworking may have run between the first check and TryAdd, and its
                // cancel-all could have missed this entry, so it is undone here.
                if (IsNetworkShutdownRequested)
                {
                    CancelMessageSending(dstId);
                    MessagesSendingQueue.TryRemove(dstId, out _);
                    sendingCts.Dispose();

                    return;
                }

                Task.Run(() =>
                {
                    bool didAbort = false;
                    try
                    {
                        // Blocks until an item arrives or the token is cancelled; cancellation
                        // throws OperationCanceledException, which is caught silently below.
                        foreach (MessageToSend messageToSend in queue.GetConsumingEnumerable(sendingMessagesToken))
                        {
                            SendMessage(messageToSend.Socket, messageToSend.Message, messageToSend.DstId,
                                sendingMessagesToken);
                        }
                    }
                    catch (OperationCanceledException)
                    {
                    }
                    catch (ThreadAbortException)
                    {
                        didAbort = true;
                    }
                    catch (Exception e)
                    {
                        Logger.LogError("CLASSIC ERROR | " + e);
                    }
                    finally
                    {
                        // The ICollection Remove of ConcurrentDictionary removes the key only if
                        // the value still matches. A newer entry added for the same id meanwhile
                        // therefore survives.
                        if (MessagesSendingQueue.TryGetValue(dstId, out var currentEntry) &&
                            currentEntry.first == sendingCts)
                        {
                            ((ICollection<KeyValuePair<string, Pair<CancellationTokenSource,
                                BlockingCollection<MessageToSend>>>>)MessagesSendingQueue).Remove(
                                new KeyValuePair<string, Pair<CancellationTokenSource,
                                    BlockingCollection<MessageToSend>>>(dstId, currentEntry));
                        }

                        // Expected removals during shutdown, or after a thread abort, are not
                        // logged.
                        if (!didAbort && !IsNetworkShutdownRequested)
                        {
                            Logger.Log("CLASSIC | Player's " + dstId + " queue removed");
                        }
                    }
                });
            }
            else
            {
                throw new Exception("New BlockingCollection was not added to MessagesSendingQueue");
            }
        }

        /// <summary>
        /// Hook order per message: WorkerStarted, SocketSendStarted, then SocketSendCompleted or
        /// SocketSendFailed. Failed can also fire when cancellation hits before any earlier hook.
        /// </summary>
        protected virtual void MessageSendWorkerStarted(Socket socket, Message message, string dstId)
        {
        }

        protected virtual void MessageSocketSendStarted(Socket socket, Message message, string dstId)
        {
        }

        protected virtual void MessageSocketSendCompleted(Socket socket, Message message, string dstId)
        {
        }

        protected virtual void MessageSocketSendFailed(Socket socket, Message message, string dstId)
        {
        }

        /// <summary>
        /// Writes one framed message and returns no result. Every failure calls
        /// MessageSocketSendFailed and is not rethrown. Also callable directly, outside the queue,
        /// with the default token.
        /// </summary>
        protected void SendMessage(Socket socket, Message message, string dstId,
            CancellationToken cancellationToken = default)
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (IsNetworkShutdownRequested)
                {
                    throw new OperationCanceledException();
                }

                MessageSendWorkerStarted(socket, message, dstId);
                string messageJson = MessageJson.GetJson(message);
                if (message.MessageType != MessageType.KEEP_ALIVE)
                {
                    LogMessageSent(Id, dstId, message.MessageId, message.MessageType, messageJson);
                }

                // One UTF-8 array of start tag, JSON and end tag; for a 40-byte JSON that is 11 +
                // 40 + 12 = 63 bytes.
                byte[] bytes = Encoding.UTF8.GetBytes(MessageStartTag + messageJson + MessageEndTag);
                int nbBytesSent = 0;
                MessageSocketSendStarted(socket, message, dstId);
                // Cancellation or shutdown closes the socket, so a Send blocked in the kernel
                // returns with an error instead of hanging.
                using (CancellationTokenRegistration registration = cancellationToken.Register(() =>
                           DisconnectSocket(socket)))
                using (CancellationTokenRegistration shutdownRegistration =
                       NetworkShutdownTokenSource.Token.Register(() => DisconnectSocket(socket)))
                {
                    while (nbBytesSent < bytes.Length)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        if (IsNetworkShutdownRequested)
                        {
                            throw new OperationCanceledException();
                        }

                        // Timeout is in microseconds: 250000 is 250 ms, so cancellation and
                        // shutdown are checked about four times a second while the socket is not
                        // writable. Send may write fewer bytes than asked, hence the loop.
                        if (socket.Poll(250000, SelectMode.SelectWrite))
                        {
                            int nbBytes = socket.Send(bytes, nbBytesSent, bytes.Length - nbBytesSent,
                                SocketFlags.None);
                            // A zero result is treated as a lost connection so the loop cannot
                            // spin forever.
                            if (nbBytes <= 0)
                            {
                                throw new SocketException((int)SocketError.ConnectionReset);
                            }

                            nbBytesSent += nbBytes;
                        }
                    }
                    // Counts only fully sent frames; bytes from a send that fails part way are not
                    // added.
                    TotalBytesSent += nbBytesSent;
                    MessageSocketSendCompleted(socket, message, dstId);
                }
            }
            catch (OperationCanceledException)
            {
                MessageSocketSendFailed(socket, message, dstId);
            }
            catch (ThreadAbortException)
            {
                MessageSocketSendFailed(socket, message, dstId);
            }
            catch (Exception e)
            {
                MessageSocketSendFailed(socket, message, dstId);
                // Only socket errors close the socket; other errors, such as a serialization
                // failure, leave it open.
                if (e is SocketException)
                {
                    DisconnectSocket(socket);
                }

                // Errors caused by cancellation or shutdown, such as using the socket closed by
                // the registrations, are not logged.
                if (!IsNetworkShutdownRequested && !cancellationToken.IsCancellationRequested)
                {
                    Logger.LogError("CLASSIC ERROR | Problem while sending message: " + e);
                }
            }
        }

        /// <summary>
        /// Turns on TCP keep-alive, registers a per-socket token and starts ListeningMessages on
        /// the thread pool. During shutdown the socket is closed instead.
        /// </summary>
        protected void StartListening(Socket socket)
        {
            if (IsNetworkShutdownRequested)
            {
                DisconnectSocket(socket);
                return;
            }

            SetKeepAliveOn(socket);
            var listeningCts = new CancellationTokenSource();
            CancellationToken token = listeningCts.Token;
            ListeningTokens[socket] = listeningCts;
            // Checked again after registering: a StopAllNetworking that cleared ListeningTokens
            // just before the add would otherwise leave this socket listening.
            if (IsNetworkShutdownRequested)
            {
                StopListening(socket);
                return;
            }

            // Passing the token to Task.Run means a token cancelled before the task starts skips
            // ListeningMessages, including its finally.
            Task.Run(() => { ListeningMessages(socket, token); }, token);
        }

        /// <summary>
        /// A null socket stops every listener. For one socket, the socket is closed even if it was
        /// never registered.
        /// </summary>
        private void StopListening(Socket socket = null)
        {
            if (socket != null)
            {
                if (ListeningTokens.TryRemove(socket, out CancellationTokenSource listeningCts))
                {
                    try
                    {
                        listeningCts.Cancel();
                    }
                    catch
                    {
                    }

                    listeningCts.Dispose();
                }

                DisconnectSocket(socket);
            }
            else
            {
                foreach (KeyValuePair<Socket, CancellationTokenSource> listeningEntry in ListeningTokens)
                {
                    try
                    {
                        listeningEntry.Value.Cancel();
                    }
                    catch
                    {
                    }

                    DisconnectSocket(listeningEntry.Key);
                    listeningEntry.Value.Dispose();
                }

                ListeningTokens.Clear();
            }
        }

        /// <summary>
        /// Read loop for one socket. A stateful UTF-8 Decoder keeps a multi-byte character split
        /// across two reads until its remaining bytes arrive. Decoded text joins the buffer, and
        /// HandleMessage dispatches whole frames and returns the unfinished tail, which becomes the
        /// new buffer.
        /// </summary>
        private void ListeningMessages(Socket socket, CancellationToken token)
        {
            try
            {
                try
                {
                    // This 250 ms timeout surfaces as SocketError.TimedOut, which the loop
                    // ignores; a socket that rejects the setting keeps its default.
                    socket.ReceiveTimeout = 250;
                }
                catch
                {
                }

                // The char buffer is sized with GetMaxCharCount, so decoding a full 8192-byte read
                // cannot overflow it.
                byte[] bytes = new byte[8192];
                Decoder decoder = Encoding.UTF8.GetDecoder();
                char[] chars = new char[Encoding.UTF8.GetMaxCharCount(bytes.Length)];
                var dataReceived = new StringBuilder(8192);
                // IsSocketConnected also polls, so a peer that closed is noticed even without a
                // zero-byte read.
                while (!token.IsCancellationRequested && !IsNetworkShutdownRequested && IsSocketConnected(socket))
                {
                    try
                    {
                        if (!socket.Poll(250000, SelectMode.SelectRead))
                        {
                            continue;
                        }

                        int nbBytesReceived = socket.Receive(bytes);
                        // Receive returns 0 when the peer has shut down its side, which ends the
                        // loop.
                        if (nbBytesReceived <= 0)
                        {
                            break;
                        }

                        TotalBytesReceived += nbBytesReceived;
                        int nbChars = decoder.GetChars(bytes, 0, nbBytesReceived, chars, 0);
                        dataReceived.Append(chars, 0, nbChars);
                        // Example: a buffer holding "<start>{a}<end><start>{b" dispatches {a} and
                        // returns "<start>{b", kept for the next read. A null return, from a
                        // handling error, empties the buffer.
                        string remainingData = HandleMessage(socket, dataReceived.ToString());
                        dataReceived.Clear();
                        if (!string.IsNullOrEmpty(remainingData))
                        {
                            dataReceived.Append(remainingData);
                        }
                    }
                    catch (SocketException e) when (e.SocketErrorCode is SocketError.TimedOut)
                    {
                    }
                    catch (SocketException e)
                    {
                        if (!token.IsCancellationRequested && !IsNetworkShutdownRequested)
                        {
                            Logger.LogError("CLASSIC ERROR | Listening messages error: " + e);
                        }
                        DisconnectSocket(socket);
                        break;
                    }
                    catch (ObjectDisposedException)
                    {
                        break;
                    }
                    catch (OperationCanceledException)
                    {
                        break;
                    }
                    catch (ThreadAbortException)
                    {
                        break;
                    }
                    catch (Exception e)
                    {
                        // Any other error is logged and reading continues.
                        Logger.LogError("CLASSIC ERROR | Listening messages error: " + e);
                    }
                }

                // A partial frame left when the loop ends is only logged, never dispatched.
                if (dataReceived.Length > 0)
                {
                    Logger.LogError("CLASSIC ERROR | Still data not handled: " + dataReceived);
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                Logger.LogError("CLASSIC ERROR | Problem while listening for messages: " + e);
            }
            finally
            {
                // The subclass is told only when the connection is gone outside shutdown;
                // StopListening for one socket closes it, so this fires then too. Going through
                // the gate means it is skipped once processing stops and waited for while
                // draining.
                if (!IsNetworkShutdownRequested && !IsSocketConnected(socket))
                {
                    TryRunIncomingAction(() => ErrorWhileListeningMessages(socket));
                }
            }
        }

        /// <summary>
        /// Connected reflects only the last operation, so this also polls for 1 ms: readable with 0
        /// bytes available means the peer closed. Not readable, or readable with data, counts as
        /// connected; any exception counts as disconnected.
        /// </summary>
        protected static bool IsSocketConnected(Socket socket)
        {
            try
            {
                if (socket == null || !socket.Connected)
                {
                    return false;
                }

                bool readable = socket.Poll(1000, SelectMode.SelectRead);
                bool noData = socket.Available == 0;
                return !readable || !noData;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Deserializes each complete frame and runs MessageReceived in arrival order. Returns the
        /// unparsed tail. On any exception, such as invalid JSON, frames already handled stay
        /// handled, the error is logged, and null is returned, discarding the rest of the buffer.
        /// </summary>
        private string HandleMessage(Socket socket, string data)
        {
            try
            {
                var items = new List<string>();
                string remainingData = ParseMessages(data, items);
                if (items.Any())
                {
                    foreach (string item in items)
                    {
                        Message message = MessageJson.From(item, PayloadHelper);
                        // A false result means processing has stopped; the remaining frames are
                        // dropped but the tail is still returned.
                        if (!TryRunIncomingAction(() =>
                            {
                                if (message.MessageType != MessageType.KEEP_ALIVE)
                                {
                                    LogMessageReceived(Id, message.SenderId, message.MessageId, message.MessageType,
                                        item);
                                }

                                MessageReceived(socket, message);
                            }))
                        {
                            break;
                        }
                    }
                }

                return remainingData;
            }
            catch (Exception e)
            {
                Logger.LogError("CLASSIC ERROR | Handle message error: " + e);
            }

            return null;
        }

        private void LogMessageSent(string id, string dstId, string messageId, MessageType messageType,
            string messageStr)
        {
            Logger.LogNetworkMessage("CLASSIC | '" + id + "' sends message " + messageType + " (" + messageId + ") to '" +
                                     dstId + "' -> " + messageStr);
        }

        private void LogMessageReceived(string id, string srcId, string messageId, MessageType messageType,
            string messageStr)
        {
            Logger.LogNetworkMessage("CLASSIC | '" + id + "' received message " + messageType + " (" + messageId +
                                     ") from '" + srcId + "' -> " + messageStr);
        }

        /// <summary>
        /// Fills messages with the bodies of complete frames and returns the unconsumed text, or
        /// null if all of it was consumed. Example: "xx&lt;start&gt;A&lt;end&gt;&lt;start&gt;B"
        /// skips "xx", adds "A", and returns "&lt;start&gt;B".
        /// </summary>
        private static string ParseMessages(string data, ICollection<string> messages)
        {
            while (!string.IsNullOrEmpty(data))
            {
                int beginIndex = data.IndexOf(MessageStartTag, StringComparison.Ordinal);
                if (beginIndex < 0)
                {
                    return data; // Conserver la fin du message non lu
                }

                // Text before a start tag can never form a frame and is discarded.
                if (beginIndex > 0)
                {
                    data = data.Substring(beginIndex);
                }

                // Searches from the current start tag, so the first end tag ends the frame; a
                // second start tag before it becomes part of the body.
                int endIndex = data.IndexOf(MessageEndTag, StringComparison.Ordinal);
                if (endIndex < 0)
                {
                    return data; // Conserver la fin du message non lu
                }

                int length = MessageStartTag.Length;
                int totalLength = endIndex - length;
                if (totalLength < 0)
                {
                    data = data.Substring(endIndex + MessageEndTag.Length);
                    continue;
                }

                // The text between the tags, i.e. the JSON envelope passed to MessageJson.From.
                string guid = data.Substring(length, totalLength);
                messages.Add(guid);
                data = data.Substring(endIndex + MessageEndTag.Length);
            }

            return null;
        }

        protected virtual void ErrorWhileListeningMessages(Socket socket)
        {
        }

        private static void SetKeepAliveOn(Socket socket)
        {
            // Keep-alive on, first probe after 1000 ms, then every 900 ms. The portable options
            // count whole seconds, so both times round to 1 s.
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
            socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.TcpKeepAliveTime, 1);
            socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.TcpKeepAliveInterval, 1);
        }

        /// <summary>
        /// Can be called repeatedly on the same socket: Shutdown errors on a closed or unconnected
        /// socket are swallowed, and Close still runs in the finally.
        /// </summary>
        protected static void DisconnectSocket(Socket socket)
        {
            if (socket == null)
            {
                return;
            }

            try
            {
                socket.Shutdown(SocketShutdown.Both);
                return;
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                try
                {
                    socket.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Order matters: incoming processing stops first so no new handlers start while sockets
        /// close; the flag is set before the token is cancelled so loops woken by it see the
        /// shutdown and skip error logs. Listeners and queues stop last.
        /// </summary>
        public void StopAllNetworking()
        {
            _ = StopIncomingMessageProcessing();
            Interlocked.Exchange(ref isNetworkShutdownRequested, 1);
            NetworkShutdownTokenSource.Cancel();
            StopListening();
            CancelMessageSending(null);
        }
    }
}
