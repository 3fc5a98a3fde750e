/*
 * One entry in a customer card's history, linking an amount, a date and a user to a card through
 * idPelatCard.
 */
using System;

namespace FenteTia.Models
{
    public class CustomerCardTransaction
    {
        public int id
        {
            get;
            set;
        }
        public DateTime theDate
        {
            get;
            set;
        }
        public int idPelatCard
        {
            get;
            set;
        }
        public decimal amount
        {
            get;
            set;
        }
        /// <summary>
        /// Nullable, unlike idUser, so an entry may have no idlogar.
        /// </summary>
        public int? idlogar
        {
            get;
            set;
        }
        public int idUser
        {
            get;
            set;
        }
    }
}
