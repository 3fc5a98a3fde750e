/*
 * Plain chat contact data: id, name, icon string and an untyped Info value.
 */
namespace PrisaRix.Xaml.Controls.Chat
{
    public class MessageContact
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public object Info { get; set; }

        public string Icon { get; set; }

    }
}
