/*
 * Wraps a licensed COM registration object and decides whether the program runs as registered, as
 * a free demo or as an extended trial, and how many days remain. Both constructors get the COM
 * class factory in-process. They build a license string by interleaving a fixed string with the
 * key the factory returns, then create the IEMRegSys2 instance that every later call uses.
 * CheckRegistration, reached through RegState, asks that object first and otherwise counts days
 * from values kept in the current user's registry. It also fills the fields that RemainingDemoDays
 * and OverallDemoDays read, so those are current only after RegState or registerKey has run.
 */
using System;

using EMRegSysLib;
using System.Runtime.InteropServices;

namespace aConverter
{
    public class RegSys
    {
        /// <summary>
        /// These two segments mark a trial serial in registerKey: zero-based characters 7 to 12 and
        /// 21 to 26, compared after upper-casing, so letter case in the serial does not matter.
        /// </summary>
        private const string c_sFirstTrialKeySegment = "8F98E7";
        private const string c_sSecondTrialKeySegment = "48D38B";

        public enum RegStates
        {
            REGISTERED,
            REGISTEREDDEMO,
            FREEDEMO,
            FREEDEMO_EXPIRED,
            REGISTEREDDEMO_EXPIRED
        };

        public enum KeyType
        {
            DEMOKEY,
            FULLKEY,
            INVALID,
        };

        /// <summary>
        /// These are the defaults for the parameterless constructor; the two-argument constructor
        /// overwrites both.
        /// </summary>
        private int iMAX_DEMODAYS = 7;
        private int iMAX_TRIALDAYS = 14;

        private EMRegSysLib.IEMRegSys2 oRegSys;
        private int m_nMaxDemoDays;
        /// <summary>
        /// iREM_DEMODAYS is set only by CheckRegistration, but registerKey also reads it, so before
        /// any RegState read it is 0 and a trial request covers the trial days alone.
        /// </summary>
        private int iREM_DEMODAYS;
        private int iREM_TRIALDAYS;
        private int nRemainingDemoDays;
        private RegStates regState;

        // get RegSys
        [Flags]
        enum CLSCTX : uint 
        { 
            CLSCTX_INPROC_SERVER = 0x1, 
            CLSCTX_INPROC_HANDLER = 0x2, 
            CLSCTX_LOCAL_SERVER = 0x4, 
            CLSCTX_INPROC_SERVER16 = 0x8, 
            CLSCTX_REMOTE_SERVER = 0x10, 
            CLSCTX_INPROC_HANDLER16 = 0x20, 
            CLSCTX_RESERVED1 = 0x40, 
            CLSCTX_RESERVED2 = 0x80, 
            CLSCTX_RESERVED3 = 0x100, 
            CLSCTX_RESERVED4 = 0x200, 
            CLSCTX_NO_CODE_DOWNLOAD = 0x400, 
            CLSCTX_RESERVED5 = 0x800, 
            CLSCTX_NO_CUSTOM_MARSHAL = 0x1000, 
            CLSCTX_ENABLE_CODE_DOWNLOAD = 0x2000, 
            CLSCTX_NO_FAILURE_LOG = 0x4000, 
            CLSCTX_DISABLE_AAA = 0x8000, 
            CLSCTX_ENABLE_AAA = 0x10000, 
            CLSCTX_FROM_DEFAULT_CONTEXT = 0x20000, 
            CLSCTX_INPROC = CLSCTX_INPROC_SERVER | CLSCTX_INPROC_HANDLER, 
            CLSCTX_SERVER = CLSCTX_INPROC_SERVER | CLSCTX_LOCAL_SERVER | CLSCTX_REMOTE_SERVER, 
            CLSCTX_ALL = CLSCTX_SERVER | CLSCTX_INPROC_HANDLER 
        }

        /// <summary>
        /// PreserveSig=false turns a failing HRESULT into an exception instead of a return code;
        /// the call returns the class object for the interface named by riid.
        /// </summary>
        [DllImport("ole32.dll", ExactSpelling = true, PreserveSig=false, CharSet=CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Interface)]
        static extern object CoGetClassObject([In, MarshalAs(UnmanagedType.LPStruct)] Guid rclsid ,
                                              CLSCTX dwClsContext ,
                                              IntPtr pServerInfo ,
                                              [In, MarshalAs(UnmanagedType.LPStruct)] Guid riid);

        /// <summary>
        /// The interface derives from IUnknown, so its members must stay in the same vtable order
        /// as the COM interface; reordering them would call the wrong native methods.
        /// </summary>
        [ComImport, Guid("B196B28F-BAB4-101A-B69C-00AA00341D07"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        interface IClassFactory2
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            object CreateInstance(
            [In, MarshalAs(UnmanagedType.Interface)] object unused,
            [In, MarshalAs(UnmanagedType.LPStruct)] Guid iid);
    
            void LockServer(
                int fLock);
    
            IntPtr GetLicInfo();
    
            [return: MarshalAs(UnmanagedType.BStr)]
            string RequestLicKey(
                [In, MarshalAs(UnmanagedType.U4)] int reserved);
    
            [return: MarshalAs(UnmanagedType.Interface)]
            object CreateInstanceLic(
                [In, MarshalAs(UnmanagedType.Interface)] object pUnkOuter,
                [In, MarshalAs(UnmanagedType.Interface)] object pUnkReserved,
                [In, MarshalAs(UnmanagedType.LPStruct)] Guid iid,
                [In, MarshalAs(UnmanagedType.BStr)] string bstrKey);
        }


		public int MaxTrialDays
		{
			get
			{
				return iMAX_TRIALDAYS;
			}
		}
	
        /// <summary>
        /// Every read reruns CheckRegistration, which reads and may write the registry and
        /// refreshes the remaining-day fields.
        /// </summary>
        public RegStates RegState
        {
            get
            {
                return CheckRegistration();
            }
        }
        public int RemainingDemoDays
        {
            get
            {
                return nRemainingDemoDays;
            }
        }

        public int OverallDemoDays
        {
            get
            {
                return m_nMaxDemoDays;
            }
        }

        public RegSys()
        {
            // If the class object does not support IClassFactory2, the cast gives null and the
            // next call throws NullReferenceException.
            IClassFactory2 oClassFactory = CoGetClassObject(typeof(EMRegSysLib.CoEMRegSysClass).GUID, 
                                                            CLSCTX.CLSCTX_INPROC_SERVER, 
                                                            new IntPtr(),
                                                            typeof(IClassFactory2).GUID) as IClassFactory2;
            String sLicKey = oClassFactory.RequestLicKey(0);
            String sFullKey = "{00000000-0000-0000-0000-000000000000}_LICENSE_KEY_PLACEHOLDER_";
            int iFull = sFullKey.Length;
            int iLic = sLicKey.Length;
            String sFinalKey = "";
            int j = 0;
            // Each character of sFullKey is followed by one character of sLicKey, and sLicKey
            // restarts from its start when used up. For example, "ABC" with "xy" gives "AxByCx".
            // The result is twice as long as sFullKey, and an empty sLicKey makes Substring throw.
            for (int i = 0; i < iFull; i++)
            {
                sFinalKey = sFinalKey + sFullKey.Substring(i, 1);
                if (j >= iLic)
                {
                    j = 0;
                }
                sFinalKey = sFinalKey + sLicKey.Substring(j, 1);
                j = j + 1;
            }
            oRegSys = (EMRegSysLib.IEMRegSys2)oClassFactory.CreateInstanceLic(null, null, (typeof (EMRegSysLib.IEMRegSys2).GUID), sFinalKey);
        }

        /// <summary>
        /// Does the same steps as the parameterless constructor but with caller-chosen lengths;
        /// passing 0 demo days makes CheckRegistration always take the trial branch.
        /// </summary>
        public RegSys(int demodays, int trialdays)
        {
            iMAX_DEMODAYS = demodays;
            iMAX_TRIALDAYS = trialdays;
            IClassFactory2 oClassFactory = CoGetClassObject(typeof(EMRegSysLib.CoEMRegSysClass).GUID, 
                                                            CLSCTX.CLSCTX_INPROC_SERVER, 
                                                            new IntPtr(),
                                                            typeof(IClassFactory2).GUID) as IClassFactory2;
            String sLicKey = oClassFactory.RequestLicKey(0);
            String sFullKey = "{00000000-0000-0000-0000-000000000000}_LICENSE_KEY_PLACEHOLDER_";
            int iFull = sFullKey.Length;
            int iLic = sLicKey.Length;
            String sFinalKey = "";
            int j = 0;
            for (int i = 0; i < iFull; i++)
            {
                sFinalKey = sFinalKey + sFullKey.Substring(i, 1);
                if (j >= iLic)
                {
                    j = 0;
                }
                sFinalKey = sFinalKey + sLicKey.Substring(j, 1);
                j = j + 1;
            }
            oRegSys = (EMRegSysLib.IEMRegSys2)oClassFactory.CreateInstanceLic(null, null, (typeof (EMRegSysLib.IEMRegSys2).GUID), sFinalKey);
		}

        private RegStates CheckRegistration()
        {
            DateTime dtNow = DateTime.Now;
            double dRes = oRegSys.IsRegistered();
            // The result counts as registered only when three tests pass: the last two digits of
            // its integer part equal today's day, the digits from the thousands up, mod 100, equal
            // the month, and the first four decimal digits minus 456 equal the year. For example,
            // an integer part of 3015 matches day 15 of month 3.
            if (((((int)dRes) % 100) == dtNow.Day) &&
               (((int)(dRes / 1000.0) % 100) == dtNow.Month) &&
               (((int)((dRes % 1.0) * 10000.0) % 10000) - 456 == dtNow.Year))
            {
                regState = RegStates.REGISTERED;
            }
            else
            {
                bool bIsTrial = false;
                

                // CreateSubKey opens the key or creates it. A missing value makes GetValue return
                // null, so ToString throws and the catch marks the install as not a trial; any
                // stored value marks a trial.
                Microsoft.Win32.RegistryKey r = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Explorer");
                try
                {
			string sControlExpire = r.GetValue("Control Data Set aC1").ToString();
                    bIsTrial = true;
                }
                catch
                {
                    bIsTrial = false;
                }

                if (iMAX_DEMODAYS == 0)
                {
                    bIsTrial = true;
                }

                Int64 iDaysNow, iDaysSaved, iDaysPassed;

                DateTime dtSaved;
                DateTime dtNow2 = DateTime.Now;
                // FileTime counts 100-nanosecond ticks; dividing by 10^7, 60, 60 and 24 gives
                // whole days since the FileTime epoch.
                iDaysNow = (Int64)(((dtNow2.ToFileTime() / 10000000) / 60) / 60) / 24;

                Microsoft.Win32.RegistryKey rn = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Explorer");
                String sDemoIn = null;
                try
                {
                    // On the first check the value is missing, so today's day count is stored and
                    // the demo period starts from that check.
                    sDemoIn = rn.GetValue("FaultDataaC1").ToString();
                }
                catch
                {
                    sDemoIn = iDaysNow.ToString();
                    rn.SetValue("FaultDataaC1", sDemoIn);
                }

                // A stored value that is not a base-10 integer makes this throw FormatException,
                // which is not caught here.
                iDaysSaved = Convert.ToInt32(sDemoIn, 10);
                iDaysPassed = iDaysNow - iDaysSaved;
                // With 7 demo days and a start 3 days ago this gives 4; with a start 10 days ago
                // it gives -3, which is clamped to 0.
                iREM_DEMODAYS = iMAX_DEMODAYS - (int)iDaysPassed;
                if (iREM_DEMODAYS < 0)
                {
                    iREM_DEMODAYS = 0;
                }
                if (!bIsTrial)
                {
                    m_nMaxDemoDays = iMAX_DEMODAYS;

                    if (iREM_DEMODAYS > 0)
                    {
                        regState = RegStates.FREEDEMO;
                        nRemainingDemoDays = iREM_DEMODAYS;
                    }
                    else
                    {
                        regState = RegStates.FREEDEMO_EXPIRED;
                        nRemainingDemoDays = 0;
                    }
                }
                else
                {
                    // Trial mode counts both periods overall and asks the COM object using trial
                    // days plus unused demo days, e.g. 14 + 4 = 18.
                    m_nMaxDemoDays = iMAX_DEMODAYS + iMAX_TRIALDAYS;
                    iREM_TRIALDAYS = oRegSys.GetRemainingDemoDaysEx(iMAX_TRIALDAYS + iREM_DEMODAYS);
                    if (iREM_TRIALDAYS < 0)
                    {
                        iREM_TRIALDAYS = 0;
                    }
                    if(iREM_TRIALDAYS > 0)
                    {
                        regState = RegStates.REGISTEREDDEMO;
                        nRemainingDemoDays = iREM_TRIALDAYS;
                    }
                    else
                    {
                        regState = RegStates.REGISTEREDDEMO_EXPIRED;
                        nRemainingDemoDays = 0;
                    }
                }
            }
            return regState;
        }

        public KeyType registerKey(String sSerial)
        {
            // Any serial that is not exactly 34 characters long is rejected before any registry or
            // COM access.
            if (sSerial.Length != 34)
                return KeyType.INVALID;
           
            if( (sSerial.Substring(7, 6).ToUpper().CompareTo(c_sFirstTrialKeySegment) == 0) &&
                (sSerial.Substring(21, 6).ToUpper().CompareTo(c_sSecondTrialKeySegment) == 0)   )
            {
                // A trial serial works once per user: if the marker value already exists the
                // serial is rejected, otherwise "1" is written so later checks take the trial
                // branch.
                Microsoft.Win32.RegistryKey r = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Explorer");
                try
                {
                    string sControlExpire = r.GetValue("Control Data Set aC1").ToString();
                    return KeyType.INVALID;
                }
                catch
                {
                    r.SetValue("Control Data Set aC1", "1");
                }

                // Uses the demo days left from the last CheckRegistration, or 0 if none has run in
                // this instance.
                iREM_TRIALDAYS = oRegSys.GetRemainingDemoDaysEx(iMAX_TRIALDAYS + iREM_DEMODAYS);
                nRemainingDemoDays = iREM_TRIALDAYS;

                return KeyType.DEMOKEY;
            }
            // The serial goes through the same day, month and year test as in CheckRegistration;
            // only when it passes is it handed to Register, and INVALID is returned otherwise.
            double dRes = oRegSys.CheckKey(ref sSerial);
            DateTime dtNow = DateTime.Now;
            if (((((int)dRes) % 100) == dtNow.Day) &&
               (((int)(dRes / 1000.0) % 100) == dtNow.Month) &&
               (((int)((dRes % 1.0) * 10000.0) % 10000) - 456 == dtNow.Year))
            {
                oRegSys.Register(ref sSerial);
                return KeyType.FULLKEY;        
            }
            return KeyType.INVALID;
        }

        /// <summary>
        /// Returns -1 when not registered and 0 when the COM result fails its check. Otherwise it
        /// returns the integer part mod 1000. The check needs the integer part divided by 1000 to
        /// equal month times day: on day 15 of month 3 that is 45, so 45120 passes and gives 120.
        /// </summary>
        public int GetRemainingUpdateDays()
        {
            DateTime dtNow = DateTime.Now;
            System.Reflection.Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
            // If the assembly has no AssemblyDescriptionAttribute, asmAttr is null and reading
            // Description throws.
            System.Reflection.AssemblyDescriptionAttribute asmAttr =
                (System.Reflection.AssemblyDescriptionAttribute)System.Attribute.GetCustomAttribute(asm, typeof(System.Reflection.AssemblyDescriptionAttribute));
            String sDescRef = asmAttr.Description;
            if (RegState == RegStates.REGISTERED)
            {
                double dRes;
                String sDesc= sDescRef;

                // sDesc is passed by reference, so the COM call can replace it while sDescRef
                // keeps the original description.
                dRes = oRegSys.GetRemainingUpdateDays(ref sDesc);
                if ((((int)(dRes/1000.0))) == (dtNow.Month * dtNow.Day))
                    return (((int)(dRes))) % 1000;
                else
                    return 0;
            }
            return -1;
        }
    }
}
