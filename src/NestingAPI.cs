using ZalsaNia.Kernel.G.D2;
using ZalsaNia.Kernel.G.D3.Curves;
using ZalsaNia.Kernel.SX;
using ZalsaNia.Kernel.SX.Collections;
using ZalsaNia.Kernel.SX.Collections.Generic;
using ZalsaNia.Kernel.SX.UI;

using System;

using static ZalsaNia.Kernel.XK.PowerNest.Wrapper;

//==================================================================================================
//
// INTERRUPT IMPLEMENTATION
//
// ZalsaNiaKernel already contains keyboard listening mechanisms to detect an interrupt on
// Esc keypic (keyboard single key), allowing to interrupt a kernel function's operation.
// No new mechanism is created, but rather the existing static methods are used :
//   KeyboardListener.IsInterrupted
//
/*==================================================================================================*/

namespace ZalsaNia.Kernel.XK.PowerNest
{
    public static partial class PowerNest
    {
        #region --- Internal Data ---

        /// <summary>
        /// Native kernel handles, where IntPtr.Zero means none. CurrentNesting and MultiResult only
        /// make sense within CurrentSession and are reset along with it.
        /// </summary>
        internal static IntPtr CurrentNesting = IntPtr.Zero;
        public static IntPtr CurrentSession = IntPtr.Zero;
        public static IntPtr MultiResult = IntPtr.Zero;

        /// <summary>
        /// Kept in static fields so the delegates handed to the native kernel stay reachable and
        /// are not garbage collected while the kernel can still call them.
        /// </summary>
        internal unsafe static Wrapper.PN2_StopNesting StopNesting;
        internal unsafe static Wrapper.PN2_MultiUpdateBest MultiUpdateBest;

        /// <summary>
        /// Nested sheets number.
        /// </summary>
        static Int32 bestSheetCount = 0;

        /// <summary>
        /// Nested Parts number.
        /// </summary>
        static Int32 bestPartCount = 0;

        /// <summary>
        /// Total length covered by the parts on the nested sheets.
        /// </summary>
        static Double bestTotalLength = 0.0;

        /// <summary>
        /// Offset applied to the credential data to build the nesting kernel key.
        /// Set it to the licensed value.
        /// </summary>
        private const UInt64 CredentialKeyOffset = 0UL;
        #endregion

        #region --- Structures ---

        /// <summary>
        /// A position.
        /// </summary>
        public struct Position
        {
            /// <summary>
            /// Metres on this side; the kernel works in millimetres.
            /// </summary>
            public Double x;
            public Double y;

            /// <summary>
            /// Package constructor: from the kernel's millimetres to metres.
            /// </summary>
            internal Position(Wrapper.PN2_Point inWrapperPoint)
            {
                // A kernel point at 1250 mm becomes 1.25 m.
                x = inWrapperPoint.x / 1000.0;
                y = inWrapperPoint.y / 1000.0;
            }

            public Position(Double inX, Double inY)
            {
                x = inX;
                y = inY;
            }
        }

        /// <summary>
        /// An orientation.
        /// </summary>
        public struct Orientation
        {
            public Int32 horizontalFlip;
            public Double minimumAngle;
            public Double maximumAngle;

            /// <summary>
            /// Package constructor.
            /// </summary>
            internal Orientation(Wrapper.PN2_Orientation inWrapperOrientation)
            {
                // The angles are copied without any unit conversion.
                horizontalFlip = inWrapperOrientation.horizontal_flip;
                minimumAngle = inWrapperOrientation.min_angle;
                maximumAngle = inWrapperOrientation.max_angle;
            }

            public Orientation(Int32 inHorizontalFlip, Double inMinAngle, Double inMaxAngle)
            {
                horizontalFlip = inHorizontalFlip;
                minimumAngle = inMinAngle;
                maximumAngle = inMaxAngle;
            }
        }
        #endregion

        #region --- Session ---

        /// <summary>
        /// Creates a new session.
        /// Deletes the previous one if any.
        /// </summary>
        public unsafe static void CreateSession()
        {
            // Releases any previous native session before the handle is overwritten, so that
            // session is not lost.
            DeleteSession();

            UInt64 aCredentialData;
            UInt64 aCredentialMask;
            PN2_GetCredentialData(&aCredentialData, &aCredentialMask);

            UInt64 aKey = 0;
            try
            {
                // Adds CredentialKeyOffset modulo 2^64 without overflowing. With data =
                // UInt64.MaxValue and an offset of 2, the else branch gives MaxValue - 1 -
                // (MaxValue - 2) = 1, which is the wrapped sum. The test keeps the plain addition
                // from ever passing UInt64.MaxValue.
                if (aCredentialData <= UInt64.MaxValue - CredentialKeyOffset)
                    aKey = aCredentialData + CredentialKeyOffset;
                else
                    aKey = aCredentialData - 1 - (UInt64.MaxValue - CredentialKeyOffset);
            }
            catch
            {
            }

            PN2_SetKey(aKey ^ aCredentialMask);
            CurrentSession = PN2_CreateSession();
        }

        /// <summary>
        /// Deletes the current session if it is defined.
        /// </summary>
        public static void DeleteSession()
        {
            // The nesting and result handles are cleared together with the session, without delete
            // calls of their own, so none of them outlives the session in these fields.
            if (CurrentSession != IntPtr.Zero)
                PN2_DeleteSession(CurrentSession);

            CurrentSession = IntPtr.Zero;
            CurrentNesting = IntPtr.Zero;
            MultiResult = IntPtr.Zero;
        }

        /// <summary>
        /// Checks if the current session is defined.
        /// </summary>
        public static void CheckCurrentSession()
        {
            if (CurrentSession == IntPtr.Zero)
                throw new System.Exception("Power Nest session is not defined");
        }

        /// <summary>
        /// Checks if a multi nest result is available.
        /// </summary>
        public static void CheckMultiResult()
        {
            if (MultiResult == IntPtr.Zero)
                throw new System.Exception("No multi nest result is available");
        }
        #endregion

        #region --- Public Methods ---

        /// <summary>
        /// Checks if the current nesting is defined.
        /// </summary>
        public static void CheckCurrentNesting()
        {
            if (CurrentNesting == IntPtr.Zero)
                throw new System.Exception("Power Nest nesting is not defined");
        }

        /// <summary>
        /// Tells if a nesting is defined.
        /// </summary>
        public static Boolean HasCurrentNesting()
        {
            return (CurrentNesting != IntPtr.Zero);
        }

        /// <summary>
        /// Creates a nesting from a sheet.
        /// Deletes the previous one if any.
        /// </summary>
        public unsafe static void CreateNesting(IntPtr inSheet)
        {
            CheckCurrentSession();

            // A previous nesting is released first so its native handle is not lost when the field
            // is overwritten.
            if (CurrentNesting != IntPtr.Zero)
                DeleteNesting();

            CurrentNesting = PN2I_CreateNesting(CurrentSession, inSheet);
        }

        /// <summary>
        /// Deletes the current nesting if it is defined.
        /// </summary>
        public unsafe static void DeleteNesting()
        {
            // With no session there is nothing to delete, so this returns instead of throwing.
            if (CurrentSession == IntPtr.Zero) return;

            CheckCurrentSession();
            if (CurrentNesting != IntPtr.Zero)
            {
                PN2I_DeleteNesting(CurrentSession, CurrentNesting);
                CurrentNesting = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Directly nests the part with specific orientation and position in the current nesting.
        /// </summary>
        public unsafe static Int32 InteractiveNestingNestPart(IntPtr inPart, Double inAngle, Position inPosition)
        {
            CheckCurrentSession();
            CheckCurrentNesting();
            PN2_Orientation aWorkOrientation = PN2_CreateOrientation(inAngle);
            // Metres to the kernel's millimetres: 0.5 m becomes 500.
            PN2_Point aDesiredPosition = PN2_CreatePoint(inPosition.x * 1000, inPosition.y * 1000);

            return PN2I_NestPart(CurrentSession, CurrentNesting, inPart, aWorkOrientation, aDesiredPosition);
        }

        /// <summary>
        /// Directly nests the parts with specific orientation and position in the current nesting.
        /// </summary>
        public unsafe static Int32 InteractiveNestingNestParts(IntPtr[] inParts,
                                                         ZalsaNia.Kernel.SX.Collections.Generic.List<Orientation> inPartsOrientations,
                                                         PointList inPartsPositions,
                                                         Int32 inPartCount)
        {
            CheckCurrentSession();
            CheckCurrentNesting();

            // Orientation
            PN2_Orientation[] aPartsOrientations = new PN2_Orientation[inPartsOrientations.Count];

            for (int orientationIndex = 0; orientationIndex < inPartsOrientations.Count; orientationIndex++)
            {
                // Only minimumAngle is sent, passed without conversion. The horizontalFlip and
                // maximumAngle of each orientation are not used.
                PN2_Orientation aWorkOrientation = PN2_CreateOrientation(inPartsOrientations[orientationIndex].minimumAngle);
                aPartsOrientations[orientationIndex] = aWorkOrientation;
            }

            // Position
            PN2_Point[] aPartsPositions = new PN2_Point[inPartsPositions.Count];

            for (int positionIndex = 0; positionIndex < inPartsPositions.Count; positionIndex++)
            {
                PN2_Point aDesiredPosition = PN2_CreatePoint(inPartsPositions[positionIndex].X * 1000,
                                                             inPartsPositions[positionIndex].Y * 1000);
                aPartsPositions[positionIndex] = aDesiredPosition;
            }

            // fixed pins the arrays so the garbage collector cannot move them during the native
            // call, and a null or empty array gives a null pointer. inPartCount is passed as the
            // length of all three arrays and is not checked against their sizes here.
            fixed (IntPtr* aPartsFix = inParts)
            {
                fixed (PN2_Orientation* aPartsOrientationsFix = aPartsOrientations)
                {
                    fixed (PN2_Point* aPartsPositionsFix = aPartsPositions)
                    {
                        return PN2I_NestParts(CurrentSession,
                                              CurrentNesting,
                                              aPartsFix,
                                              aPartsOrientationsFix,
                                              aPartsPositionsFix,
                                              inPartCount);
                    }
                }
            }
        }

        /// <summary>
        /// Directly removes the part with specific orientation and position in the current nesting.
        /// </summary>
        public unsafe static Int32 InteractiveNestingRemovePart(IntPtr inPart)
        {
            CheckCurrentSession();
            CheckCurrentNesting();

            return PN2I_RemovePart(CurrentSession, CurrentNesting, inPart);
        }

        /// <summary>
        /// Directly removes the parts with specific orientation and position in the current nesting.
        /// </summary>
        public unsafe static Int32 InteractiveNestingRemoveParts(IntPtr[] inParts, Int32 inPartCount)
        {
            CheckCurrentSession();
            CheckCurrentNesting();

            fixed (IntPtr* aPartsFix = inParts)
            {
                // inPartCount is passed as the array length and is not checked against
                // inParts.Length.
                return PN2I_RemoveParts(CurrentSession, CurrentNesting, aPartsFix, inPartCount);
            }
        }

        /// <summary>
        /// Tries to nest the part with specific orientation and position in the current nesting.
        /// </summary>
        public unsafe static Boolean InteractiveNestingTryNestPart(IntPtr inPart, Double inAngle, Position inPosition)
        {
            CheckCurrentSession();
            CheckCurrentNesting();
            PN2_Orientation aWorkOrientation = PN2_CreateOrientation(inAngle);
            PN2_Point aDesiredPosition = PN2_CreatePoint(inPosition.x * 1000, inPosition.y * 1000);

            // The kernel signals success with 1, and any other value gives false.
            return PN2I_TryNestPart(CurrentSession, CurrentNesting, inPart, aWorkOrientation, aDesiredPosition) == 1;
        }

        /// <summary>
        /// Tries to nest the part around a point with specific orientation and position in the current nesting.
        /// </summary>
        public unsafe static Boolean InteractiveNestingTryNestPartAround(IntPtr inPart, Double inAngle, Position inPosition, out Position ioFoundPosition)
        {
            CheckCurrentSession();
            CheckCurrentNesting();

            PN2_Orientation aWorkOrientation = PN2_CreateOrientation(inAngle);
            PN2_Point aDesiredPosition = PN2_CreatePoint(inPosition.x * 1000, inPosition.y * 1000);

            // On failure the out position stays at (0, 0).
            ioFoundPosition = new Position();

            PN2_Point aOutPosition;
            Int32 aResult = PN2I_TryNestPartAround(CurrentSession, CurrentNesting, inPart, aWorkOrientation, aDesiredPosition, &aOutPosition);
            if (aResult == 1)
            {
                ioFoundPosition = new Position(aOutPosition);
            }
            return aResult == 1;
        }

        /// <summary>
        /// Tries to squeeze the part around a point with specific orientation and position in the current nesting.
        /// </summary>
        public unsafe static Boolean InteractiveNestingTrySqueezePart(IntPtr inPart,
                                                                      Double inAngle,
                                                                      Position inStartingPosition,
                                                                      Position inObjectivePosition,
                                                                      Boolean inIsSlideOnContacts,
                                                                      out Position ioFoundPosition)
        {
            CheckCurrentSession();
            CheckCurrentNesting();

            // This method takes inAngle in radians and converts it to degrees, so π/2 becomes 90.
            // The other interactive methods pass inAngle on unconverted.
            PN2_Orientation aWorkOrientation = PN2_CreateOrientation(inAngle * 180 / Math.PI);
            PN2_Point aStartingPosition = PN2_CreatePoint(inStartingPosition.x * 1000, inStartingPosition.y * 1000);
            PN2_Point aObjectivePosition = PN2_CreatePoint(inObjectivePosition.x * 1000, inObjectivePosition.y * 1000);
            // The kernel takes this flag as an integer: 1 for true, 0 for false.
            Int32 aIsSlideOnContact = inIsSlideOnContacts ? 1 : 0;
            ioFoundPosition = new Position();
            PN2_Point aOutPosition;
            Int32 aResult = PN2I_TrySqueezePart(CurrentSession,
                                                CurrentNesting,
                                                inPart,
                                                aWorkOrientation,
                                                aStartingPosition,
                                                aObjectivePosition,
                                                aIsSlideOnContact,
                                                &aOutPosition);
            if (aResult == 1)
            {
                ioFoundPosition = new Position(aOutPosition);
            }
            return aResult == 1;
        }
        #endregion

        #region --- Multi Nest ---

        /// <summary>
        /// Static constructor.
        /// </summary>
        static unsafe PowerNest()
        {
            CurrentNesting = IntPtr.Zero;
            CurrentSession = IntPtr.Zero;
            MultiResult = IntPtr.Zero;

            bestSheetCount = 0;
            bestPartCount = 0;
            bestTotalLength = 0.0;

            // Implement a method and send it to the Nesting Kernel to enable to stop the nesting
            StopNesting = ShouldStop;

            // Implement a method and send it to the Nesting Kernel to enable to have better results during the operation
            MultiUpdateBest = BetterNesting;
        }

        /// <summary>
        /// Sets the number of Processors to use during the Nesting (ZalsaNia internal use only).
        /// </summary>
        public static Boolean SetProcessorNumber(Int32 inProcessorNumber)
        {
            // Returns true when the kernel reports 0. No session check is made, so without a
            // session IntPtr.Zero is passed.
            return PN2_SetSessionNbThreads(CurrentSession, inProcessorNumber) == 0;
        }

        /// <summary>
        /// Multi nest.
        /// </summary>
        public unsafe static void MultiNest(IntPtr[] inSheets, Int32 inSheetCount, IntList inSheetQuantities, IntPtr[] inParts, Int32 inPartCount, Double inTime)
        {
            // Cleared before the session check, so a call that throws never leaves the previous
            // result in place.
            MultiResult = IntPtr.Zero;

            CheckCurrentSession();
            
            Int32[] aSheetQuantities = new Int32[inSheetCount];
            // inSheetQuantities must not hold more entries than inSheetCount, or the copy throws
            // IndexOutOfRangeException. Missing entries stay 0.
            for (Int32 i = 0; i < inSheetQuantities.Count; i++)
                aSheetQuantities[i] = inSheetQuantities[i];

            // These flags are stack locals, so the addresses handed to the kernel stay valid only
            // until this method returns.
            Boolean aInterruptVariable = false;
            Boolean aInfoVariable = false;

            // Define the functions that the Nesting Kernel can call to enable interrupt and gives results back
            PN2_SetSessionMultiCallbacks(CurrentSession,
                                         StopNesting,
                                         &aInterruptVariable,
                                         MultiUpdateBest,
                                         &aInfoVariable);
            // The best tallies start from zero for each new multi nest. MultiNestMore and
            // CompleteMultiResultWithFillerParts keep the previous tallies.
            bestSheetCount = 0;
            bestPartCount = 0;
            bestTotalLength = 0.0;

            fixed (IntPtr* aInSheetsFix = inSheets)
            {
                fixed (Int32* aSheetQuantitiesFix = aSheetQuantities)
                {
                    fixed (IntPtr* aInPartsFix = inParts)
                    {
                        MultiResult = PN2_MultiNest(CurrentSession,
                                                    aInSheetsFix,
                                                    inSheetCount,
                                                    aSheetQuantitiesFix,
                                                    aInPartsFix,
                                                    inPartCount,
                                                    inTime);
                    }
                }
            }
        }

        /// <summary>
        /// Pre Nest one or several parts on successive sheets.
        /// </summary>
        public unsafe static void MultiPreNest(Int32 inSheetCount, IntPtr[] inSheets, IntList inPartCountOnSheets, IntPtr[] inParts, DoubleList inPartsOrientations, ZalsaNia.Kernel.G.D3.PointList inPartsPositions)
        {
            CheckCurrentSession();

            // Index of the parts on the sheet to nest
            Int32[] aPartCountOnSheets = new Int32[inSheetCount];
            // Same sizing rule as MultiNest: inPartCountOnSheets must not hold more entries than
            // inSheetCount.
            for (Int32 aIndex = 0; aIndex < inPartCountOnSheets.Count; aIndex++)
                aPartCountOnSheets[aIndex] = inPartCountOnSheets[aIndex];

            // Orientations
            PN2_Orientation[] aPartsOrientations = new PN2_Orientation[inPartsOrientations.Count];

            for (int orientationIndex = 0; orientationIndex < inPartsOrientations.Count; orientationIndex++)
            {
                // Orientations come in as radians and go to the kernel in degrees, so π/4 becomes
                // 45.
                PN2_Orientation aWorkOrientation = PN2_CreateOrientation(inPartsOrientations[orientationIndex] * 180 / Math.PI);
                aPartsOrientations[orientationIndex] = aWorkOrientation;
            }

            // Positions
            PN2_Point[] aPartsPositions = new PN2_Point[inPartsPositions.Count];

            for (int positionIndex = 0; positionIndex < inPartsPositions.Count; positionIndex++)
            {
                PN2_Point aDesiredPosition = PN2_CreatePoint(inPartsPositions[positionIndex].X * 1000,
                                                             inPartsPositions[positionIndex].Y * 1000);
                aPartsPositions[positionIndex] = aDesiredPosition;
            }

            fixed (IntPtr* aInSheetsFix = inSheets)
            {
                fixed (Int32* aPartCountOnSheetsFix = aPartCountOnSheets)
                {
                    fixed (IntPtr* aInPartsFix = inParts)
                    {
                        fixed (PN2_Orientation* aPartsOrientationsFix = aPartsOrientations)
                        {
                            fixed (PN2_Point* aPartsPositionsFix = aPartsPositions)
                            {
                                // Unlike MultiNest, no interrupt or progress callbacks are
                                // registered here, and the best tallies are not reset.
                                MultiResult = PN2_MultiPreNest(CurrentSession,
                                                               inSheetCount,
                                                               aInSheetsFix,
                                                               aPartCountOnSheetsFix,
                                                               aInPartsFix,
                                                               aPartsOrientationsFix,
                                                               aPartsPositionsFix);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Nests more parts on the multi result.
        /// </summary>
        public unsafe static void MultiNestMore(IntPtr[] inSheets, Int32 inSheetCount, IntList inSheetQuantities, IntPtr[] inParts, Int32 inPartCount, Double inTime)
        {
            CheckCurrentSession();
            CheckMultiResult();

            Int32[] aSheetQuantities = new Int32[inSheetCount];
            for (Int32 i = 0; i < inSheetQuantities.Count; i++)
                aSheetQuantities[i] = inSheetQuantities[i];

            Boolean aInterruptVariable = false;
            Boolean aInfoVariable = false;

            // Define the functions that the Nesting Kernel can call to enable interrupt and gives results back
            PN2_SetSessionMultiCallbacks(CurrentSession,
                                         StopNesting,
                                         &aInterruptVariable,
                                         MultiUpdateBest,
                                         &aInfoVariable);

            fixed (IntPtr* aInSheetsFix = inSheets)
            {
                fixed (Int32* aSheetQuantitiesFix = aSheetQuantities)
                {
                    fixed (IntPtr* aInPartsFix = inParts)
                    {
                        // The previous result handle is passed in, and MultiResult is replaced by
                        // the one returned.
                        MultiResult = PN2_MultiNestMore(CurrentSession,
                                                        MultiResult,
                                                        aInSheetsFix,
                                                        inSheetCount,
                                                        aSheetQuantitiesFix,
                                                        aInPartsFix,
                                                        inPartCount,
                                                        inTime);
                    }
                }
            }
        }

        /// <summary>
        /// Nests filler parts on each sheet and unstack the sheets to fill the smaller ones of the result.
        /// </summary>
        public unsafe static void CompleteMultiResultWithFillerParts(IntPtr[] inParts, Int32 inPartCount, Double inTime)
        {
            CheckCurrentSession();
            CheckMultiResult();

            Boolean aInterruptVariable = false;
            Boolean aInfoVariable = false;

            // Define the functions that the Nesting Kernel can call to enable interrupt and gives results back
            PN2_SetSessionMultiCallbacks(CurrentSession,
                                         StopNesting,
                                         &aInterruptVariable,
                                         MultiUpdateBest,
                                         &aInfoVariable);

            fixed (IntPtr* aInPartsFix = inParts)
            {
                MultiResult = PN2_CompleteMultiResultWithFillerParts(CurrentSession,
                                                                     MultiResult,
                                                                     aInPartsFix,
                                                                     inPartCount,
                                                                     inTime);
            }
        }

        /// <summary>
        /// Gets the orientation and position of a part in the result.
        /// </summary>
        public unsafe static Int32 GetNestedPart(IntPtr inSheetResult, IntPtr inPart, out Orientation ioOrientation, out Position ioPosition)
        {
            CheckCurrentSession();

            PN2_Point aGetPosition;
            PN2_Orientation aGetOrientation;
            // The position is converted to metres, while the orientation angles are copied as the
            // kernel gives them. ret is the kernel status and is returned unchecked.
            Int32 ret = PN2_GetNestedPart(CurrentSession, inSheetResult, inPart, &aGetPosition, &aGetOrientation);

            ioOrientation = new Orientation(aGetOrientation);
            ioPosition = new Position(aGetPosition); 

            return ret;
        }

        /// <summary>
        /// Gets the number of sheets in the result.
        /// </summary>
        public unsafe static Int32 GetMultiResultInfos()
        {
            CheckCurrentSession();
            CheckMultiResult();
    
            Int32 aCount;
            // A negative status from the kernel is turned into an exception.
            if (PN2_GetMultiResultInfos(CurrentSession, MultiResult, &aCount) < 0)
                throw new Exception("Unable to do automatic nesting.");
            
            return aCount;
        }

        /// <summary>
        /// Gets a particular sheet result in the result.
        /// </summary>
        public unsafe static IntPtr GetResult(Int32 inSheetIndex, out IntPtr outSheet)
        {
            outSheet = IntPtr.Zero;

            CheckCurrentSession();
            CheckMultiResult();

            IntPtr aSheet;
            // The returned handle is the sheet result used by GetResultInfos, Compact and Spread;
            // outSheet receives the sheet itself.
            IntPtr ret = PN2_GetResult(CurrentSession, MultiResult, inSheetIndex, &aSheet);

            outSheet = aSheet;

            return ret;
        }

        /// <summary>
        /// Gets the total length straigtened and the number of nested parts for a given sheet.
        /// </summary>
        public unsafe static void GetResultInfos(IntPtr inSheetResult, out Double outLength, out Int32 outNestedPartCount)
        {
            outLength = 0;
            outNestedPartCount = 0;

            CheckCurrentSession();
            CheckMultiResult();

            Double aLength = 0;
            Int32 aNbNestedPart = 0;

            // The kernel status is not read here, and the outputs stay 0 unless the kernel writes
            // them. A length of 2500 mm comes back as 2.5 m.
            PN2_GetResultInfos(CurrentSession, inSheetResult, &aLength, &aNbNestedPart);

            outLength = aLength / 1000.0; // Meters
            outNestedPartCount = aNbNestedPart;
        }

        /// <summary>
        /// Compacts a particular sheet result in the result.
        /// </summary>
        public static IntPtr Compact(IntPtr inSheetResult, Int32 inType, Double inTime)
        {
            CheckCurrentSession();
            CheckMultiResult();

            // Returns -1 on failure. Otherwise, returns a valid compact result pointer
            IntPtr aResult = PN2_Compact(CurrentSession, inSheetResult, inType, inTime);
            // A failure is mapped to IntPtr.Zero, so callers only need to test for a null handle.
            if (aResult < 0)
                return IntPtr.Zero;
            else
                return aResult;
        }

        /// <summary>
        /// Spreads a particular sheet result in the result.
        /// </summary>
        public static IntPtr Spread(IntPtr inSheetResult, Boolean inOnWholeSheet, Double inTime)
        {
            CheckCurrentSession();
            CheckMultiResult();

            // Returns -1 on failure. Otherwise, returns a valid spread result pointer
            IntPtr aResult = PN2_Spread(CurrentSession, inSheetResult, inOnWholeSheet, inTime);
            if (aResult < 0)
                return IntPtr.Zero;
            else
                return aResult;
        }
        #endregion

        #region --- Internal methods ---

        internal static unsafe Boolean ShouldStop(void* inNestingData)
        {
            Boolean aShouldStop = false;

            // Registered with the kernel during multi nesting. Esc raises the interrupt through
            // the existing keyboard listener described at the top of this file.
            if (KeyboardListener.IsInterrupted())
            {
                aShouldStop = true;
            }

            return aShouldStop;
        }

        internal static unsafe void BetterNesting(void* inNestingData, IntPtr inSession, IntPtr inResult)
        {
            Int32 aSheetCount;
            // On a negative status the update is ignored and the best tallies stay as they were.
            if (PN2_GetMultiResultInfos(inSession, inResult, &aSheetCount) < 0)
                return;

            Int32 aPartCount = 0;
            Double aTotalLength = 0.0;

            for (Int32 aSheetIndex = 0; aSheetIndex < aSheetCount; aSheetIndex++)
            {
                IntPtr aSheet;
                IntPtr aSheetResult = PN2_GetResult(inSession, inResult, aSheetIndex, &aSheet);

                Double aLength;
                Int32 aNbNestedPart;
                PN2_GetResultInfos(inSession, aSheetResult, &aLength, &aNbNestedPart);

                aPartCount += aNbNestedPart;
                // Lengths are summed in metres, matching what GetResultInfos returns.
                aTotalLength += aLength / 1000.0;
            }

            // The three tallies are replaced together whenever any one of them grows, so they
            // always describe the same result.
            if (aSheetCount > bestSheetCount || aPartCount > bestPartCount || aTotalLength > bestTotalLength)
            {
                bestSheetCount = aSheetCount;
                bestPartCount = aPartCount;
                bestTotalLength = aTotalLength;
            }
        }

        #endregion
    }
}
