// Stand-in for the Kayako support desk behind the support and FAQ forms: no desk is reachable here, so nothing is loaded or sent.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Dependencies.Kayako;
using Assets.Dependencies.Logging;
using Assets.Model.Common.Events;
using Assets.Model.Common.Logging;
using Assets.ViewModel.Base;
using KayakoRestApi;
using KayakoRestApi.Core.Knowledgebase;
using KayakoRestApi.Core.Tickets;
using KayakoRestApi.Core.Tickets.Extension;
using KayakoRestApi.Core.Users;

namespace Assets.ViewModel.Common
{
	/// <summary>
	/// Keeps what the Kayako client reports (tickets, posts, FAQ, unread count) for the support
	/// forms and raises an event on each update. Requests to the desk are made only when
	/// KayakoSupportManager.CanUse; otherwise the general support conversation is shown instead.
	/// </summary>
	public class KayakoSupport : ISupport
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public readonly EventNoExcept OnUserUpdated = new EventNoExcept();
		public readonly EventNoExcept OnTicketsUpdated = new EventNoExcept();
		public readonly EventNoExcept OnAttachmentUpdated = new EventNoExcept();
		public readonly EventNoExcept OnReplyCountChange = new EventNoExcept();
		public readonly EventNoExcept<int> OnTicketUpdated = new EventNoExcept<int>();
		public readonly EventNoExcept<int> OnPostsUpdated = new EventNoExcept<int>();
		public readonly EventNoExcept<int> OnRateStatusUpdated = new EventNoExcept<int>();

		private readonly Dictionary<int, List<TicketPost>> _posts = new Dictionary<int, List<TicketPost>>();
		private readonly List<KnowledgebaseCategory> _categories = new List<KnowledgebaseCategory>();
		private TicketAttachment _attachment;

		public KayakoSupport()
		{
			Tickets = new List<Ticket>();
		}

		public KayakoClient Client { get; private set; }
		public bool IsInited { get; private set; }
		public string UserId { get; private set; }
		public UserData User { get; private set; }
		public List<Ticket> Tickets { get; private set; }
		public List<TicketCategory> TicketCategories { get; private set; }
		public KnowledgebaseCategory Faq { get; private set; }
		public int UnreadCount { get; private set; }

		public bool HasAttachemt
		{
			get { return _attachment != null; }
		}

		public void SetUserId(string userId)
		{
			UserId = userId;
		}

		public bool CanShowFaq()
		{
			return KayakoSupportManager.CanUse && Faq != null;
		}

		/// <summary>
		/// Opens the ticket list, or the general support conversation when the desk can't be used;
		/// onOpened follows either way.
		/// </summary>
		public void OpenSupportForm(Action onOpened = null)
		{
			if (KayakoSupportManager.CanUse)
				AppViewModel.Forms.Open(FormType.SupportForm);
			else
				AppViewModel.Support.ShowConversation();
			if (onOpened != null)
				onOpened();
		}

		/// <summary>
		/// onInit runs once the desk is reachable; without one the forms stay uninitialised.
		/// </summary>
		public void InitConversion(Action onInit)
		{
			if (!KayakoSupportManager.CanUse || Client == null)
			{
				Log.Warn("InitConversion: no support desk");
				return;
			}
			IsInited = true;
			onInit();
		}

		public List<TicketPost> GetPostsByTicketId(int ticketId)
		{
			List<TicketPost> posts;
			return _posts.TryGetValue(ticketId, out posts) ? posts : null;
		}

		public void TryLoadPosts(Ticket ticket)
		{
			if (!IsInited) return;
			Log.InfoFormat("Posts of ticket {0} requested", ticket.Id);
		}

		public void CreateTicket(string subject, string text, int categoryId, int? subCategoryId, int? serverId,
			Dictionary<string, string> metadata)
		{
			Log.WarnFormat("CreateTicket [{0}] in category {1}: no support desk", subject, categoryId);
		}

		public void AddPost(int ticketId, string message)
		{
			Log.WarnFormat("AddPost to ticket {0}: no support desk", ticketId);
		}

		public void RateTicket(int ticketId, int rating, string comment)
		{
			Log.WarnFormat("RateTicket {0} ({1}): no support desk", ticketId, rating);
		}

		/// <summary>
		/// There is no image picker on this device: onDenied follows at once.
		/// </summary>
		public void ChooseAttachment(Action onDenied)
		{
			if (onDenied != null)
				onDenied();
		}

		public void LoadAttachment(int attachmentId, int ticketPostId, int ticketId, Action onDenied)
		{
			if (onDenied != null)
				onDenied();
		}

		public void ClearAttachment()
		{
			_attachment = null;
			OnAttachmentUpdated.Enqueue();
		}

		public IEnumerable<KnowledgebaseCategory> GetSubCategories(KnowledgebaseCategory category)
		{
			return _categories.Where(c => c.ParentKnowledgebaseCategory == category);
		}

		public IEnumerable<KnowledgebaseArticle> GetArticles(KnowledgebaseCategory category)
		{
			return Enumerable.Empty<KnowledgebaseArticle>();
		}

		/// <summary>
		/// The content comes back through onLoaded; with no desk it is empty.
		/// </summary>
		public void GetArticleContent(KnowledgebaseArticle article, Action<string> onLoaded)
		{
			onLoaded(null);
		}

		#region ISupport

		public void UpdateKnowledgebase(KnowledgebaseCategory knowledgebase)
		{
			if (knowledgebase.ParentKnowledgebaseCategory == null)
				Faq = knowledgebase;
			if (!_categories.Contains(knowledgebase))
				_categories.Add(knowledgebase);
		}

		public void UpdateTickets(Ticket ticket)
		{
			Tickets.RemoveAll(t => t.Id == ticket.Id);
			Tickets.Add(ticket);
			OnTicketUpdated.Enqueue(ticket.Id);
			OnTicketsUpdated.Enqueue();
		}

		public void UpdateTickets(List<Ticket> tickets)
		{
			Tickets = tickets ?? new List<Ticket>();
			OnTicketsUpdated.Enqueue();
		}

		public void UpdateTicket(int ticketId)
		{
			OnRateStatusUpdated.Enqueue(ticketId);
		}

		public void UpdateTicketPosts(int ticketId, List<TicketPost> posts)
		{
			_posts[ticketId] = posts;
			OnPostsUpdated.Enqueue(ticketId);
		}

		public void UpdateTicketPosts(int ticketId, TicketPost post)
		{
			List<TicketPost> posts;
			if (!_posts.TryGetValue(ticketId, out posts))
				_posts[ticketId] = posts = new List<TicketPost>();
			posts.Add(post);
			OnPostsUpdated.Enqueue(ticketId);
		}

		public void UpdateUser(UserData user)
		{
			User = user;
			OnUserUpdated.Enqueue();
		}

		public void AttachmentWasLoaded(TicketAttachment attachment)
		{
			_attachment = attachment;
			OnAttachmentUpdated.Enqueue();
		}

		public void UpdateUnreadCount(int count)
		{
			UnreadCount = count;
			OnReplyCountChange.Enqueue();
		}

		#endregion
	}
}
