/// <summary>
/// Build configuration kinds, plus note actions and authorisation states.
/// </summary>
public enum BuildType { Debug, Test, Release }

namespace Pelnetix
{
    public enum ActionNoteType {
        Update,
        Delete
    }

    public enum AuthorisationStatus { NotDetermined, Denied, WhenInUse, Always }
}
