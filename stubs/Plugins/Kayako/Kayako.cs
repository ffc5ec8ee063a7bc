// Stand-in for the Kayako REST API client library: the support desk holds no tickets, articles or users.
using System;
using System.Collections.Generic;

namespace KayakoRestApi
{
    /// <summary>
    /// Empty here; the library's client is built from API credentials and gives access to tickets,
    /// users and knowledgebase.
    /// </summary>
    public class KayakoClient
    {
    }
}

namespace KayakoRestApi.Core.Users
{
    public class UserData
    {
    }
}

namespace KayakoRestApi.Core.Knowledgebase
{
    public class KnowledgebaseCategory
    {
        public string Title { get; set; }
        public int ParentKnowledgebaseCategoryId { get; set; }
        public KnowledgebaseCategory ParentKnowledgebaseCategory { get; set; }
    }

    public class KnowledgebaseArticle
    {
        public string Subject { get; set; }
    }
}

namespace KayakoRestApi.Core.Tickets
{
    public class Ticket
    {
        public int Id { get; set; }
        public int TypeId { get; set; }
        public string Subject { get; set; }
        public bool IsClosed { get; set; }
        public bool IsRead { get; set; }
        public bool NeedRate { get; set; }
        public TicketPost LastPost { get; set; }
    }

    public class TicketPost
    {
        public int Id { get; set; }
        public DateTime DateTime { get; set; }
        public string Contents { get; set; }
        public bool IsAdministrator { get; set; }
        public bool IsSurveyComment { get; set; }
        public int Rating { get; set; }
        public int RateTicketId { get; set; }
        public bool HasAttachments { get; set; }
        public List<TicketAttachment> Attachments { get; set; }
    }

    public class TicketAttachment
    {
        public int Id { get; set; }
        public int TicketId { get; set; }
        public int TicketPostId { get; set; }
    }
}

namespace KayakoRestApi.Core.Tickets.Extension
{
    public class TicketCategory
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public TicketCategoryDescription Description { get; set; }
        public List<TicketSubCategory> SubCategories { get; set; }
    }

    public class TicketCategoryDescription
    {
        public string Text { get; set; }
        public string Url { get; set; }
    }

    public class TicketSubCategory
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public List<string> TicketParams { get; set; }
    }
}
