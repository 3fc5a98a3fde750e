/*
 * One card held by a customer, with its type, number, validity dates, balance, points, bonus and
 * transaction history.
 */
using System;

namespace FenteTia.Models
{
    public class CustomerCard
    {
        public int CardId
        {
            get;
            set;
        }
        /// <summary>
        /// CardTypeName and CardNum are required, so every object initializer must set both; the
        /// other members may keep their defaults.
        /// </summary>
        public required string CardTypeName
        {
            get;
            set;
        }
        public required string CardNum
        {
            get;
            set;
        }
        public int IdPELAT
        {
            get;
            set;
        }
        /// <summary>
        /// StartDate and ValidUntil are nullable; nothing in this class compares them or checks
        /// expiry.
        /// </summary>
        public DateTime? StartDate
        {
            get;
            set;
        }
        public DateTime? ValidUntil
        {
            get;
            set;
        }
        public decimal Ypoloipo
        {
            get;
            set;
        }
        public CustomerCardTransaction[] history
        {
            get;
            set;
        }
        public int Points
        {
            get;
            set;
        }
        public CardType CardType
        {
            get;
            set;
        }
        public Bonus Bonus
        {
            get;
            set;
        }
        public int? UserDiscountId
        {
            get;
            set;
        }
    }
}
