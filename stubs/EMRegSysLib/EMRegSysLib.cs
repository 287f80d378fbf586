// Stand-in for the EMRegSysLib COM type library (the licence server). It always refuses: no
// value it returns encodes today's date, and it grants no demo or update days.
using System;
using System.Runtime.InteropServices;

namespace EMRegSysLib
{
    [ComImport, Guid("BBD0048F-D0B5-413F-BF48-AAB2F1617DA5")]
    public interface IEMRegSys2
    {
        double IsRegistered();
        int GetRemainingDemoDaysEx(int days);
        double CheckKey(ref string serial);
        void Register(ref string serial);
        double GetRemainingUpdateDays(ref string productDescription);
    }

    /// <summary>
    /// 0.0 never encodes a date: its day and month parts are 0, and no day or month is 0.
    /// </summary>
    [Guid("41981491-0CF5-4591-9045-C176DA6D7FE9"), ClassInterface(ClassInterfaceType.None)]
    public class CoEMRegSysClass : IEMRegSys2
    {
        public virtual double IsRegistered() { return 0.0; }
        public virtual int GetRemainingDemoDaysEx(int days) { return 0; }
        public virtual double CheckKey(ref string serial) { return 0.0; }
        // Registers nothing, so IsRegistered stays refused.
        public virtual void Register(ref string serial) { }
        public virtual double GetRemainingUpdateDays(ref string productDescription) { return 0.0; }
    }
}
