/*
 * Scans the buttons reachable through a button wrapper for one that validates as a depot, lab tool
 * or FTR key. The three public checks all go through FindKey. FindKey walks two port types and
 * their port numbers up to 15 and asks the wrapper for buttons of the matching family. Each button
 * it finds goes to a fresh AcpiButton for reading and validation. The wrapper is closed in a
 * finally block after each port type, and the scan stops at the first button that validates.
 */
using System;

namespace AcpKeyValidatorLib
{
    public class AcpKeyValidator : IAcpKeyValidator
    {
        public bool IsDepotKeyAttached()
        {
            // The access flag is discarded; FindKey overwrites this initial value, so the true has
            // no effect on the result.
            bool bFullAccess = true;
            return FindKey(HardwareKeyType.DEPOT_KEY, out bFullAccess);
        }

        public bool IsLabtoolKeyAttached(out bool bFullAccess)
        {
            bFullAccess = false;
            return FindKey(HardwareKeyType.LABTOOL_KEY, out bFullAccess);
        }

        public bool IsFTRKeyAttached()
        {
            bool bFullAccess = true;
            return FindKey(HardwareKeyType.FTR_KEY, out bFullAccess);
        }

        #region Internal Methods
        /// <summary>
        /// Any other key type returns false before the wrapper is created, so no hardware is
        /// touched.
        /// </summary>
        internal bool FindKey(HardwareKeyType keyType, out bool bFullAccess)
        {
            bool isValidKey = false;
            int portNum = 0;
            bFullAccess = false;
            if ((HardwareKeyType.LABTOOL_KEY != keyType) && (HardwareKeyType.DEPOT_KEY != keyType) && (HardwareKeyType.FTR_KEY != keyType))
            {
                return false;
            }
            short portTypeSP2 = 2;
            short portTypeSP1 = 6;

            IBtnWrapperLib.MultiBtnWrapper ibtnWapper = new IBtnWrapperLib.MultiBtnWrapper();
            // A step of 4 gives exactly two passes, port type 2 and then 6; the next value, 10,
            // ends the loop.
            for (short portType = portTypeSP2; portType <= portTypeSP1; portType += 4)
            {
                try
                {
                    ibtnWapper.PortType = portType;
                    ibtnWapper.CreateButton();
                    short treg = 1;
                    // On port type 6 the scan starts at port 2 instead of 1.
                    if (ibtnWapper.PortType == 6)
                        treg = 2;
                    for (short portNo = treg; portNo <= 15; portNo++)
                    {
                        ibtnWapper.PortNumber = portNo;
                        // Depot and lab tool keys share one search family (255); only FTR keys use
                        // family 4.
                        short searchKeyType = Definitions.DptKeyType;
                        if (keyType == HardwareKeyType.FTR_KEY)
                        {
                            searchKeyType = Definitions.FtrKeyType;
                        }
                        bool keyFound = ibtnWapper.FindFirstBtn(searchKeyType);
                        if (keyFound)
                        {
                            // Each found button gets a new AcpiButton, so no data read from an
                            // earlier button is reused. An exception from one button counts as
                            // invalid, and the search moves on to the next button of the same
                            // family.
                            do
                            {
                                try
                                {
                                    ibtnWapper.OpenNonMotoBtn(portNum);
                                    AcpiButton acpButton = new AcpiButton();
                                    if (keyType == HardwareKeyType.DEPOT_KEY)
                                    {
                                        isValidKey = acpButton.IsDepot(ibtnWapper, out bFullAccess);
                                    }
                                    else if (keyType == HardwareKeyType.LABTOOL_KEY)
                                    {
                                        isValidKey = acpButton.IsLabTool(ibtnWapper, out bFullAccess);
                                    }
                                    else if (keyType == HardwareKeyType.FTR_KEY)
                                    {
                                        isValidKey = acpButton.IsFTR(ibtnWapper);
                                        bFullAccess = true;
                                    }
                                    acpButton = null;
                                }
                                catch (Exception)
                                {
                                    isValidKey = false;
                                }
                                if (!isValidKey)
                                    keyFound = ibtnWapper.FindNextBtn();
                            }
                            while (keyFound && (!isValidKey));
                        }
                        // Both breaks are needed: this one leaves the port-number loop and the
                        // next one leaves the port-type loop. The finally block still closes the
                        // wrapper on that path.
                        if (isValidKey)
                            break;
                    }
                    if (isValidKey)
                        break;
                }
                catch (Exception)
                {
                    // A failure while setting up a port type abandons only that port type; the
                    // loop continues with the next one.
                    isValidKey = false;
                }
                finally
                {
                    ibtnWapper.CloseButton();
                }
            }

            return isValidKey;
        }

        #endregion
    }
}
