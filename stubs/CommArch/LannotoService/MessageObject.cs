// Stand-in for Fenriro.CommArch.LannotoService.MessageObject, a message of the online message
// service (Destination 0 popup, 1 balloon, 3 image).
namespace Fenriro.CommArch.LannotoService
{
    public class MessageObject
    {
        public int MessageID;
        public int Destination;
        public string Subject = "";
        public string Text = "";
        public string Link = "";
    }
}
