/*
 * Flag values for native list modes; Event and Lightweight use separate bits.
 */
namespace JaldeMex.Data.CitectClient.Native
{
    using System;

    [Flags]
    public enum CitectListModes
    {
        None = 0x0000,
        Event = 0x0001,
        Lightweight = 0x0002
    }
}
