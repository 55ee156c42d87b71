using System;

namespace beltavia.MsCrm.Core
{
    /// <summary>
    /// Modules (and kinds of field) a CRM field takes part in
    /// </summary>
    [Flags]
    public enum QModules : uint
    {
        None = 0,
        AC1 = 0x0001,
        AC2 = 0x0002,
        AC3 = 0x0004,
        PH = 0x0008,
        TS1 = 0x0010,
        TS2 = 0x0020,
        Merge = 0x0040,
        Composite = 0x0080,
        ActivityParty = 0x0100,
        Picklist = 0x0200,
        Reference = 0x0400
    }

    /// <summary>
    /// Settings objects that follow the reloads of their settings file
    /// </summary>
    public interface IQCrmSettings
    {
        void OnReload(object sender, EventArgs e);
    }

    public delegate void VoidFunc0();

    public delegate void VoidFunc1(VoidFunc0 func);
}
