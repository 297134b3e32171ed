/*
 * Drives the chat toolkit end to end against the shared stub server: account registration and
 * login, the user picker, sending and loading a conversation, the chat list with unread counts and
 * read receipts, polling for new messages, and splitting long messages into bubble sections. Each
 * helper adds a component to the test host, sets its private fields by name and activates it.
 * Where the component answers later, the helper runs the engine loop until a listener has recorded
 * the result. Other helpers build the UI templates (bubbles, up/down stacks, list rows) and the
 * pools that clone them, so components are wired together as a scene would wire them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TALLELIX.UIModule.LayoutAutoResize;
using TALLELIX.UIModule.MessageSystem;
using TALLELIX.UtilitySystems.PoolingSystem;
using TALLELIX.UtilitySystems.TimeOnlineSystem;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

namespace TALLELIX.Tests
{
    /// <summary>
    /// Belongs to xUnit's "server" collection, which shares the ServerFixture and keeps these
    /// classes from running in parallel with each other. That matters because UNITY_URL_MAP is a
    /// process-wide environment variable.
    /// </summary>
    [Collection("server")]
    public class P048_MessagesTests : EngineTest
    {
        readonly ServerFixture _server;
        /// <summary>
        /// Table names are made per instance, and xUnit builds a new instance for each test.
        /// Several tests expect alice to register as new, so they rely on these names not being
        /// shared between tests.
        /// </summary>
        readonly string _accounts = ServerFixture.Unique("chat_accounts"), _chats = ServerFixture.Unique("chats");
        /// <summary>
        /// Two distinct one-pixel sprites, so assertions can tell by reference whether a component
        /// chose the seen tick or the unseen one.
        /// </summary>
        readonly Sprite _seen = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
        readonly Sprite _unseen = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
        /// <summary>
        /// Counts completed sends across every sender this test creates; Send and the conversation
        /// test wait for it to reach a target.
        /// </summary>
        int _sent;

        /// <summary>The components' default URLs reach the stub server.</summary>
        public P048_MessagesTests(ServerFixture server)
        {
            _server = server;
            // Entries are prefix=replacement pairs separated by ';', and both chat hosts point at
            // the same stub.
            Environment.SetEnvironmentVariable("UNITY_URL_MAP", $"https://chat-backend.example={server.Url};https://chat-host.example={server.Url}");
        }

        public override void Dispose()
        {
            // Clearing the mapping before the base teardown keeps later test classes from
            // inheriting these redirects.
            Environment.SetEnvironmentVariable("UNITY_URL_MAP", null);
            base.Dispose();
        }

        (string, object) Accounts => ("tableName", _accounts);
        (string, object) Chats => ("tableName", _chats);
        (string, object) Script(string name) => ("phpUrl", _server.Url + "/games_files/general_files/php/chat_managment/" + name);

        /// <summary>
        /// Asserts rather than returning, so a result that never arrives within the 3000 limit
        /// passed to RunUntil fails the test at the waiting line.
        /// </summary>
        static void Wait(Func<bool> done) => Assert.True(EngineLoop.RunUntil(done, 3000));

        static SO_User User(string name, string password = "secret")
        {
            var user = ScriptableObject.CreateInstance<SO_User>();
            user.SetUserName(name);
            user.SetUserPassword(password);
            return user;
        }

        /// <summary>
        /// Fields are set while the component's object is still inactive and activation comes last,
        /// so the component's enable-time code sees the configured values.
        /// </summary>
        static T Add<T>(params (string field, object value)[] fields) where T : Component
        {
            var c = Host.Add<T>();
            foreach (var (field, value) in fields) c.Set(field, value);
            c.gameObject.SetActive(true);
            return c;
        }

        /// <summary>
        /// Returns "success", "exists" or "error", depending on which registration event fires. It
        /// never returns null, because it waits until one of them has fired.
        /// </summary>
        string Register(SO_User user)
        {
            var register = Add<Mn_UserRegister>(Accounts, ("userScriptableObject", user));
            string outcome = null;
            register.OnRegistrationSuccess.AddListener(() => outcome = "success");
            register.OnRegistrationFailed_UserExists.AddListener(() => outcome = "exists");
            register.OnRegistrationFailed_ServerError.AddListener(() => outcome = "error");
            register.TryRegister();
            Wait(() => outcome != null);
            return outcome;
        }

        /// <summary>
        /// OnLogin gives true and OnLoginFailed gives false; ok.Value is read only after the wait
        /// has seen a value.
        /// </summary>
        bool LogIn(SO_User user)
        {
            var login = Add<Mn_UserLogin>(Accounts, ("user", user));
            bool? ok = null;
            login.OnLogin.AddListener(() => ok = true);
            login.OnLoginFailed.AddListener(() => ok = false);
            login.CheckCredentials();
            Wait(() => ok.HasValue);
            return ok.Value;
        }

        /// <summary>A message sent through the toolkit's sender, as the sender's chat does.</summary>
        void Send(string from, string to, string text)
        {
            // Taking a snapshot of the counter first lets the wait demand exactly one more
            // completed send. For example, if before is 2, the wait ends at 3.
            int before = _sent;
            // Each message gets a fresh Guid id and the current time, and every call creates a new
            // sender component.
            Sender().Send(new S_MessageData { id = Guid.NewGuid().ToString(), message = text, senderName = from, momentSent = S_TimeAPIResponse.Now }, from, to);
            Wait(() => _sent == before + 1);
        }

        Mn_SendMessageToServer Sender()
        {
            var sender = Add<Mn_SendMessageToServer>(Chats);
            // Every sender reports completion into the shared _sent counter.
            sender.Get<UnityEvent>("onSent").AddListener(() => _sent++);
            return sender;
        }

        static Mn_Pooler Pool(GameObject template)
        {
            // The template is deactivated so it stays hidden. Both the active and the inactive
            // pooled items are kept under the pool's own object.
            template.SetActive(false);
            var pool = Host.Add<Mn_Pooler>();
            pool.Set("poolableObject", template).Set("activeParent", pool.gameObject).Set("deactiveParent", pool.gameObject).gameObject.SetActive(true);
            return pool;
        }

        static GameObject Ui(string name, Transform parent)
        {
            // A RectTransform makes the object a UI element. SetParent with worldPositionStays
            // false keeps the local layout values, and a null parent leaves the object at the
            // scene root.
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>A bubble section: its text, a background and the read tick (Mn_Message's visibility image).</summary>
        static GameObject Bubble(Transform parent = null)
        {
            var bubble = Ui("bubble", parent);
            var text = Ui("text", bubble.transform).AddComponent<TextMeshProUGUI>();
            bubble.AddComponent<Mn_CloudSection>().Set("textMeshRef", text).Set("backgroundImages", new List<Image> { bubble.AddComponent<Image>() });
            bubble.AddComponent<Mn_Message>().Set("visibilityImage", Ui("tick", bubble.transform).AddComponent<Image>());
            return bubble;
        }

        /// <summary>A bubble builder with its pools: single bubbles, up/down stacks, middle sections.</summary>
        static Mn_ChatBuilder Builder(params (string, object)[] limits)
        {
            // The up/down template stays inactive while it is built. It holds two bubbles, which
            // Mn_VerticalAutoResize lays out one under the other.
            var stack = Ui("stack", null);
            stack.SetActive(false);
            Bubble(stack.transform);
            Bubble(stack.transform);
            stack.AddComponent<Mn_VerticalAutoResize>();
            // The caller's limits come first and the three pools are appended after them, each
            // pool with its own template instance.
            return Add<Mn_ChatBuilder>(limits.Concat(new (string, object)[] { ("uniquePooler", Pool(Bubble())), ("upDownPooler", Pool(stack)), ("middlePooler", Pool(Bubble())) }).ToArray());
        }

        /// <summary>A user's chat screen: the manager with its bubble builders and view, the conversation loader feeding it, the sender its messages go to.</summary>
        (Mn_ChatManager chat, Mn_GetConversation loader) ChatScreen(SO_User me)
        {
            // The other user's messages are built by the left builder, as the conversation test
            // checks through the left pool. _seen is the sprite given to the chat for read
            // messages.
            var chat = Add<Mn_ChatManager>(("rightBuilder", Builder()), ("leftBuilder", Builder()), ("chat", Add<Mn_VerticalAutoResize>()), ("user", me), ("visibilityImage", _seen));
            var loader = Add<Mn_GetConversation>(Chats, Script("get_conversation.php"));
            // A received conversation fills the chat. Each message the user adds goes to the
            // sender created here, and each added message id is passed back to AddMessage.
            loader.OnConversationReceived.AddListener(chat.LoadConversation);
            chat.Get<UnityEvent<S_MessageData, string, string>>("onAddedMessageByMe").AddListener(Sender().Send);
            chat.Get<UnityEvent<string>>("onAddedMessage").AddListener(chat.AddMessage);
            return (chat, loader);
        }

        static void Open(Mn_GetConversation loader, string me, string other)
        {
            bool entered = false;
            // Waits for the loaded-conversation event, which carries the receiver and a count,
            // rather than for the messages themselves.
            loader.OnLoadedConversationData.AddListener((receiver, count) => entered = true);
            loader.RequestConversation(me, other);
            Wait(() => entered);
        }

        static List<GameObject> Bubbles(Mn_ChatManager chat) => chat.Get<Mn_VerticalAutoResize>("chat").GetAllItems();

        /// <summary>
        /// Collects every text in bubble order, so a message split into sections yields several
        /// strings.
        /// </summary>
        static IEnumerable<string> Texts(Mn_ChatManager chat) => Bubbles(chat).SelectMany(b => b.GetComponentsInChildren<TextMeshProUGUI>()).Select(t => t.text);

        /// <summary>A user's chat list: rows with an unread badge and a read tick for the last message.</summary>
        Mn_AllUserChatsReceiver ChatList(SO_User me)
        {
            // The row template holds an unread badge with a count text and a "visualized" holder
            // for the tick. Mn_User shows or hides the badge and the holder, and Mn_Message sets
            // the tick's sprite.
            var row = Ui("row", null);
            var badge = Ui("unread", row.transform);
            Ui("count", badge.transform).AddComponent<TextMeshProUGUI>();
            var visualized = Ui("visualized", row.transform);
            row.AddComponent<Mn_User>().Set("messagesToBeReadGameObject", badge).Set("messageVisualizedGameObject", visualized);
            row.AddComponent<Mn_Message>().Set("visibilityImage", Ui("tick", visualized.transform).AddComponent<Image>());
            return Add<Mn_AllUserChatsReceiver>(Chats, ("chatsPooler", Pool(row)), ("chatsContainer", Add<Mn_VerticalAutoResize>()),
                ("visibilityImage", _seen), ("notVisibilityImage", _unseen), ("userScriptableObject", me));
        }

        /// <summary>Downloads the chat list; each row: the other user, the last message, the unread badge ("" when hidden), the read tick (null when hidden).</summary>
        static (string, string, string, Sprite)[] Rows(Mn_AllUserChatsReceiver list)
        {
            bool loaded = false;
            list.onChatWithOtherUsersLoaded.AddListener(others => loaded = true);
            list.DownloadPreviewChatsWithUser();
            Wait(() => loaded);
            return list.Get<Mn_VerticalAutoResize>("chatsContainer").GetAllItems().Select(row =>
            {
                var user = row.GetComponent<Mn_User>();
                var badge = user.Get<GameObject>("messagesToBeReadGameObject");
                return (user.Get<string>("otherUserName"), user.Get<string>("lastMessage"), badge.activeSelf ? badge.GetComponentInChildren<TextMeshProUGUI>().text : "",
                    user.Get<GameObject>("messageVisualizedGameObject").activeSelf ? row.GetComponent<Mn_Message>().Get<Image>("visibilityImage").sprite : null);
            }).ToArray();
        }

        [Fact]
        public void TwoUsers_RegisterAndLogIn_AndAWrongPasswordIsRefused()
        {
            // bob's password differs from the default, so logging in as bob with "secret" must
            // fail.
            SO_User alice = User("alice"), bob = User("bob", "hunter2");
            // The third registration reuses alice's name with another password and is refused as
            // existing.
            Assert.Equal(new[] { "success", "success", "exists" }, new[] { Register(alice), Register(bob), Register(User("alice", "other")) });
            // A wrong password and an unregistered name both fail.
            Assert.Equal(new[] { true, true, false, false }, new[] { LogIn(alice), LogIn(bob), LogIn(User("bob", "secret")), LogIn(User("nobody")) });
        }

        [Fact]
        public void UserPicker_OffersTheOtherUsersNotExcluded_AndStartsTheChosenChat()
        {
            SO_User alice = User("alice");
            // alice registers too. The expected options show that she is left out of her own list,
            // along with the excluded carol.
            foreach (var user in new[] { alice, User("bob"), User("carol"), User("dave") }) Register(user);
            var dropdown = Host.Add<TMP_Dropdown>();
            var picker = Add<Mn_AllUserManagment>(Accounts, ("user", alice), ("dropdown", dropdown));
            bool loaded = false;
            (string, string) started = default;
            picker.OnUsersLoaded.AddListener(() => loaded = true);
            picker.OnStartChatWithUser.AddListener((me, other) => started = (me, other));

            picker.LoadUsersExcluding(new List<string> { "carol" });
            Wait(() => loaded);
            Assert.Equal(new[] { "bob", "dave" }, dropdown.options.Select(o => o.text));
            // Index 1 of the options [bob, dave] selects dave.
            dropdown.value = 1;
            picker.LoadChatWithUser();
            // LoadChatWithUser reports the pair (current user, selected user) with no wait, so it
            // fires before returning.
            Assert.Equal(("alice", "dave"), started);
        }

        [Fact]
        public void Conversation_SentByOneUser_IsReceivedByTheOther_WithItsBubbles()
        {
            var (alice, aliceLoader) = ChatScreen(User("alice"));
            Open(aliceLoader, "alice", "bob");
            var ids = new List<string>();
            alice.Get<UnityEvent<string>>("onAddedMessage").AddListener(ids.Add);
            // There are 25 pieces of the form "message i. ". Each is 11 characters for i below 10
            // and 12 characters for the rest, which gives 10 × 11 + 15 × 12 = 290 characters.
            string longText = string.Concat(Enumerable.Range(0, 25).Select(i => "message " + i + ". "));
            foreach (string text in new[] { "Hi Bob!", longText })
            {
                alice.SetMessageToSendByMe(text);
                alice.SendNewMessage();
                // The test waits until completed sends catch up with added message ids, which
                // keeps the two messages going one at a time.
                Wait(() => _sent == ids.Count);
            }

            var (bob, _) = ChatScreen(User("bob"));
            S_ChatData received = default;
            // Captures the conversation that is delivered when the list row is clicked, through
            // the loader's static Instance.
            Mn_GetConversation.Instance.OnConversationReceived.AddListener(c => received = c);
            var list = ChatList(User("bob"));
            Rows(list);
            // Row 0 is the chat with alice, the only conversation bob has in this test.
            list.Get<Mn_VerticalAutoResize>("chatsContainer").GetAllItems()[0].GetComponent<Mn_User>().OnClicked();
            Wait(() => received.messages != null);

            // The 290-character text arrives as two sections of 191 and 99 characters. With the
            // builders' default limits, it becomes an up/down stack with no middle section, and
            // both users see the same three texts.
            var expected = new[] { "Hi Bob!", longText.Substring(0, 191), longText.Substring(191) };
            Assert.Equal(expected, Texts(alice));
            Assert.Equal(expected, Texts(bob));
            // The short greeting is a single bubble from the left builder's unique pool, because
            // on bob's screen it comes from the other user.
            Assert.True(bob.Get<Mn_ChatBuilder>("leftBuilder").Get<Mn_Pooler>("uniquePooler").HasElement(Bubbles(bob)[0]));
            // The last section of the split message carries the send time. It must equal the time
            // that the server's conversation data holds for that message's id.
            Assert.Equal(Bubbles(bob)[1].GetComponentsInChildren<Mn_Message>().Last().GetMomentSent(), received.GetData(ids[1]));
        }

        [Fact]
        public void ChatList_ShowsLastMessageAndUnreadCount_AndTheSenderGetsTheReadReceipt()
        {
            // alice sends bob two messages, carol sends bob one, and bob replies to carol. As a
            // result, bob's two rows differ in unread count and in who wrote the last message.
            Send("alice", "bob", "first");
            Send("alice", "bob", "are you there? call me back");
            Send("carol", "bob", "hello");
            Send("bob", "carol", "hi carol");
            var (alice, loader) = ChatScreen(User("alice"));
            Open(loader, "alice", "bob");
            var receipt = Add<Mn_CheckMessageRead>(Chats);
            bool? read = null;
            receipt.OnMessageRead.AddListener(() => read = true);
            receipt.OnMessageNotRead.AddListener(() => read = false);
            receipt.OnMessageRead.AddListener(alice.FriendReadAllMessages);
            // Before bob opens anything, alice's messages are unread, so the first check result
            // must be "not read".
            receipt.EnableCheck("alice", "bob");
            Wait(() => read == false);
            var bobList = ChatList(User("bob"));
            // In alice's row, the last message is cut after 20 characters plus "...", 2 messages
            // are unread, and no tick is shown because the last message is alice's. In carol's
            // row, bob's reply is last, carol's message still counts as 1 unread, and the tick
            // shows the unseen sprite.
            Assert.Equal(new[] { ("alice", "are you there? call ...", "2", (Sprite)null), ("carol", "hi carol", "1", _unseen) }, Rows(bobList));

            var marker = Add<Mn_MarkMessagesAsRead>(Chats);
            int marks = 0;
            // The check is disabled on the first mark while EnableCheck is called twice. The count
            // therefore shows whether the duplicate start marks a second time.
            marker.OnMarkedAsRead.AddListener(() => { marks++; marker.DisableCheck(); });
            marker.EnableCheck("alice", "bob");
            marker.EnableCheck("alice", "bob");
            // Waits for both the mark and alice's receipt, which also triggers
            // FriendReadAllMessages.
            Wait(() => marks > 0 && read == true);
            Assert.Equal(1, marks);
            // Every one of alice's bubbles switches to the seen sprite, and bob's unread badge for
            // alice disappears.
            Assert.All(Bubbles(alice), b => Assert.Same(_seen, b.GetComponent<Mn_Message>().Get<Image>("visibilityImage").sprite));
            Assert.Equal("", Rows(bobList)[0].Item3);
        }

        [Fact]
        public void Polling_FindsTheOtherUsersNewMessage_AndAddsItsBubble()
        {
            // This message is sent before the chat opens, so it is part of the loaded conversation
            // rather than found by polling.
            Send("bob", "alice", "hello alice");
            SO_User me = User("alice");
            var (alice, loader) = ChatScreen(me);
            var fetcher = Add<Mn_GetNewMessages>(Chats, Script("get_new_messages.php"), ("user", me));
            var poll = Add<Mn_CheckNewMessagesLoop>(Chats, Script("check_new_messages.php"), ("user", me));
            // The fetcher and the poll loop both start only once the conversation is loaded. A
            // poll that finds something triggers the fetch, and the fetch's results add a left
            // bubble and register its id.
            loader.OnLoadedConversationData.AddListener(fetcher.Init);
            loader.OnLoadedConversationData.AddListener(poll.Init);
            poll.OnNewMessagesFound.AddListener(fetcher.RequestNewMessages);
            fetcher.OnNewMessageByOtherUserReceived.AddListener(alice.AddLeftPersonMessage);
            fetcher.OnNewMessageReceivedID.AddListener(alice.AddMessage);
            var polls = new List<string>();
            poll.OnNewMessagesFound.AddListener(() => polls.Add("new"));
            poll.OnNoNewMessages.AddListener(() => polls.Add("none"));

            Open(loader, "alice", "bob");
            // The first poll runs before the second message exists.
            Wait(() => polls.Count == 1);
            Send("bob", "alice", "are you there?");
            Wait(() => polls.Contains("new") && polls.Last() == "none");
            // Repeated results are collapsed into runs, e.g. none, none, new, none, none becomes
            // none, new, none, so the number of idle polls does not matter.
            Assert.Equal(new[] { "none", "new", "none" }, polls.Where((p, i) => i == 0 || p != polls[i - 1]));
            Assert.Equal(new[] { "hello alice", "are you there?" }, Texts(alice));
        }

        [Fact]
        public void Polling_StartedTwice_PollsOncePerInterval()
        {
            ChatScreen(User("alice"));
            var poll = Add<Mn_CheckNewMessagesLoop>(Chats, Script("check_new_messages.php"), ("user", User("alice")));
            int polls = 0;
            poll.OnNoNewMessages.AddListener(() => polls++);
            // Calling Init twice must not start a second loop.
            poll.Init("bob", 0);
            poll.Init("bob", 0);
            Wait(() => polls == 1);
            // One poll result must not be followed by another within 60 more engine steps.
            Assert.False(EngineLoop.RunUntil(() => polls > 1, 60));
        }

        [Fact]
        public void Builder_SplitsALongMessage_IntoUpMiddleAndDownSections()
        {
            // A text of up to 5 characters fits one bubble. Longer text puts 4 characters in the
            // top section, 4 in the bottom one and the rest in middle sections of 3.
            var builder = Builder(("maxCharactersForUnique", 5), ("maxCharactersForUp", 4), ("maxCharactersForMiddle", 3), ("maxCharactersForDown", 4));
            var (stack, message) = builder.BuildMessage("Hello, how are you?", S_TimeAPIResponse.Now);
            // The 19-character text exceeds 5. So "Hell" goes up, "you?" goes down, and the 11
            // characters between them fill middle sections of 3: "o, ", "how", " ar" and the
            // remainder "e ".
            Assert.Equal(new[] { "Hell", "o, ", "how", " ar", "e ", "you?" }, stack.GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text));
            // The returned Mn_Message sits on the stack's last child.
            Assert.Same(stack.transform.GetChild(stack.transform.childCount - 1).gameObject, message.gameObject);
        }
    }
}
