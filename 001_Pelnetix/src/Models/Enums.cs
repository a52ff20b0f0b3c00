/*
 * Deep link target kinds and keyboard input kinds for text entry.
 */
namespace Pelnetix.Models
{
    public enum DeepLinkType {
        Tab, App, Page, Quest, Level, Step
    }

    public enum KeyboardEntryType
        {
            Default, DefaultNoAutoCapitalization, Name, Numbers, Email, Url, SecureText
        }
}
