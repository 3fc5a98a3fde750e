/*
 * Describes a branch store with its location, town, server address and load figures; IsOverLoaded
 * is the only member computed from the others.
 */
namespace FenteTia.Models
{
    public class BranchStore
    {
        public int Id
        {
            get;
            set;
        }
        public int Number
        {
            get;
            set;
        }
        public string Name
        {
            get;
            set;
        }
        public double Lat
        {
            get;
            set;
        }
        public double Lng
        {
            get;
            set;
        }
        public int TownId
        {
            get;
            set;
        }
        public string TownName
        {
            get;
            set;
        }
        public float OpH
        {
            get;
            set;
        }
        public bool Available
        {
            get;
            set;
        }
        public float MaxOpH
        {
            get;
            set;
        }
        public string StatusMessage
        {
            get;
            set;
        }
        public string TownInternetName
        {
            get;
            set;
        }
        public string ServerAddress
        {
            get;
            set;
        }
        /// <summary>
        /// True only when OpH is strictly above MaxOpH: OpH 12 with MaxOpH 10 gives true, but 10
        /// with 10 gives false. Both default to 0, so a store with neither set is not overloaded.
        /// </summary>
        public bool IsOverLoaded => OpH > MaxOpH;
    }
}
