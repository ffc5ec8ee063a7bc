/*
 * Declares a receiver for support data: knowledgebase categories, single tickets or ticket lists,
 * ticket posts, user data, loaded attachments and an unread count. It also exposes a KayakoClient.
 */
using System.Collections.Generic;
using KayakoRestApi;
using KayakoRestApi.Core.Knowledgebase;
using KayakoRestApi.Core.Tickets;
using KayakoRestApi.Core.Users;
using UnityEngine;

namespace Assets.Dependencies.Kayako
{
    public interface ISupport
    {
        void UpdateKnowledgebase(KnowledgebaseCategory knowledgebase);

        void UpdateTickets(Ticket ticket);

        void UpdateTickets(List<Ticket> tickets);

        void UpdateTicket(int ticketId);

        void UpdateTicketPosts(int ticketId, List<TicketPost> posts);

        void UpdateTicketPosts(int ticketId, TicketPost post);

        void UpdateUser(UserData user);

        void AttachmentWasLoaded(TicketAttachment attachment);

        void UpdateUnreadCount(int count);

        KayakoClient Client { get; }
    }
}
