/*
 * Kitchen lookup entry: an integer id and a description text.
 */
namespace FenteTia.Models.Kitchen
{
    public class KitchenTmhmata
    {
        public int Id { get; set; }
        public string Perig { get; set; }
    }
}
