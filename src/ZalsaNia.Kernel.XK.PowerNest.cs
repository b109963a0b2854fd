/*
 * Declares the managed bindings to the native nesting library anpn2.dll. These are point and
 * orientation structs laid out to match native memory, two callback delegate types, and static
 * extern entry points. The calls form a handle-based flow: a session is created first, and shapes,
 * sheets and parts are added to it, each returning an opaque IntPtr handle. A nesting call then
 * yields a result or multi-result handle, which is queried for part placements, and the session is
 * deleted at the end. Many imports return an int, and PN2_ErrorMessage accepts such an int as an
 * error code.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using ZalsaNia.Kernel.G.D2.Curves;
using ZalsaNia.Kernel.G.D3.Curves;
using ZalsaNia.Kernel.G.D3.Shapes;
using ZalsaNia.Kernel.SX;
using ZalsaNia.Kernel.SX.Diagnostics;

namespace ZalsaNia.Kernel.XK.PowerNest
{
    #region PowerNestWrapper

    /// <summary>
    /// On .NET Framework this attribute removes the runtime stack walk for unmanaged-code
    /// permission on each call into anpn2.dll, so code calling this internal class gets no such
    /// check from the runtime.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal class Wrapper
    {
        /// <summary>
        /// Passed by value and through PN2_Point* pointers into native arrays, so the default
        /// sequential layout of two doubles in this order must match the native struct; adding or
        /// reordering a field would shift every point the native side reads.
        /// </summary>
        public struct PN2_Point
        {
            public double x;
            public double y;
        };

        /// <summary>
        /// The struct has no constructor, so this helper is the shorthand for building a point to
        /// pass as a pivot or a position.
        /// </summary>
        public static PN2_Point PN2_CreatePoint( double x, double y )
        {
            return new PN2_Point() { x = x, y = y };
        }

        /// <summary>
        /// Under sequential layout with default packing, the int sits at offset 0 and the doubles
        /// at offsets 8 and 16 after 4 bytes of padding, which must agree with the native
        /// definition. Because every field is an int or a double, the struct is blittable and can
        /// go through PN2_Orientation* pointers unchanged.
        /// </summary>
        public struct PN2_Orientation
        {
            public int horizontal_flip;
            public double min_angle;
            public double max_angle;
        };

        /// <summary>
        /// Native code calls these delegates with Cdecl, while the imports use StdCall. A delegate
        /// instance handed to the session callback setters must stay referenced from managed code
        /// for as long as native code may call it; otherwise the garbage collector can reclaim it
        /// and leave a dangling function pointer.
        /// </summary>
        [UnmanagedFunctionPointer( CallingConvention.Cdecl )]
        public unsafe delegate void PN2_MultiUpdateBest( void* user_data, IntPtr session, IntPtr result );


        /// <summary>
        /// The bool return of a delegate is marshalled by default as a 4-byte Win32 BOOL.
        /// </summary>
        [UnmanagedFunctionPointer( CallingConvention.Cdecl )]
        public unsafe delegate bool PN2_StopNesting( void* user_data );

        // PowerNest API pour ZalsaNia

        [DllImport( "anpn2.dll", EntryPoint = "#601", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        internal unsafe static extern void
            PN2_GetCredentialData( ulong* a, ulong* b );

        /// <summary>
        /// The key crosses as an unsigned 64-bit value because of UnmanagedType.U8. Like most
        /// imports here, it is bound by export ordinal, so the C# method name is free to change but
        /// the ordinal must match the DLL's export table.
        /// </summary>
        [DllImport( "anpn2.dll", EntryPoint = "#600", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        internal unsafe static extern void
            PN2_SetKey( [MarshalAs( UnmanagedType.U8 )] ulong key );

        /// <summary>
        /// The returned handle is the first argument to most other imports in this class and is
        /// released through PN2_DeleteSession.
        /// </summary>
        [DllImport( "anpn2.dll", EntryPoint = "#301", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        public static extern IntPtr
            PN2_CreateSession();
        [DllImport( "anpn2.dll", EntryPoint = "#303", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        public static extern int
            PN2_DeleteSession( IntPtr session );

        /// <summary>
        /// Takes no session, so it applies outside any session. The LPStr attribute marshals the
        /// file name as an ANSI string even though the import declares CharSet.Unicode.
        /// </summary>
        [DllImport( "anpn2.dll", EntryPoint = "#302", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        public static extern int
            PN2_LogFunctionCalls( [MarshalAs( UnmanagedType.LPStr )] string file );

        /// <summary>
        /// p must point at nb_points contiguous PN2_Point values, and pivot is passed by value. The
        /// returned shape handle feeds the hole, protection, common-cut and AddPart calls.
        /// </summary>
        [DllImport( "anpn2.dll", EntryPoint = "#304", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        public unsafe static extern IntPtr
            PN2_AddShape( IntPtr session, PN2_Point* p, int nb_points, PN2_Point pivot );
        /// <summary>
        /// One point buffer is shared by nb_outlines outlines whose sizes are read from
        /// nb_outline_point. For example, outlines of 4 and 3 points need 7 points in all_points,
        /// {4, 3} in nb_outline_point and nb_outlines = 2.
        /// </summary>
        [DllImport( "anpn2.dll", EntryPoint = "#27", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        public unsafe static extern IntPtr
            PN2_AddComplexShape( IntPtr session, PN2_Point* all_points, int* nb_outline_point,
                                 int nb_outlines, PN2_Point pivot );

        /// <summary>
        /// Adds one polygon of hole_nb_points contiguous points to an existing shape handle from
        /// PN2_AddShape or PN2_AddComplexShape.
        /// </summary>
        [DllImport( "anpn2.dll", EntryPoint = "#305", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        public unsafe static extern int
            PN2_ShapeAddHole( IntPtr session, IntPtr shape, PN2_Point* hole_points, int hole_nb_points );

        /// <summary>
        /// Sets the protection as a distance, whereas the next import gives it as an explicit
        /// polygon.
        /// </summary>
        [DllImport( "anpn2.dll", EntryPoint = "#307", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        public static extern int
            PN2_ShapeSetProtectionOffset( IntPtr session, IntPtr shape, double protection_offset );
        [DllImport( "anpn2.dll", EntryPoint = "#306", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        public unsafe static extern int
            PN2_ShapeSetProtectionLine( IntPtr session, IntPtr shape, PN2_Point* protection,
                                        int protection_nb_points );
        /// <summary>
        /// Takes the same session and shape handles as PN2_ShapeSetProtectionLine, with a polygon
        /// of protection_nb_points points.
        /// </summary>
        [DllImport( "anpn2.dll", EntryPoint = "#33", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        public unsafe static extern int
            PN2_HoleSetProtectionLine( IntPtr session, IntPtr shape, PN2_Point* protection,
                                       int protection_nb_points );
        /// <summary>
        /// Uses the same packing as PN2_AddComplexShape: protections holds the points of all
        /// nb_polygons polygons back to back, and outlines_nb_points holds one count per polygon.
        /// </summary>
        [DllImport( "anpn2.dll", EntryPoint = "#308", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        public unsafe static extern int
            PN2_ComplexShapeSetProtectionLine( IntPtr session, IntPtr shape, PN2_Point* protections,
                                               int* outlines_nb_points, int nb_polygons );


        /// <summary>
        /// The returned sheet handle is what PN2_Nest, PN2_PreNest, the multi-nest calls and
        /// PN2I_CreateNesting take as sheets.
        /// </summary>
        [DllImport( "anpn2.dll", EntryPoint = "#201", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        public static extern IntPtr
            PN2_AddMetalSheet( IntPtr session, double width, double length );
        /// <summary>
        /// Builds a sheet from a polygon of nb_points contiguous points instead of width and
        /// length.
        /// </summary>
        [DllImport( "anpn2.dll", EntryPoint = "#34", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        public unsafe static extern IntPtr
            PN2_AddPolygonalSheet( IntPtr session, PN2_Point* points, int nb_points );
        [DllImport( "anpn2.dll", EntryPoint = "#35", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        public unsafe static extern IntPtr
            PN2_AddPolygonalSheetWithBorderGap( IntPtr session, PN2_Point* points, int nb_points, double border_gap );


        /// <summary>
        /// Unlike PN2_AddMetalSheet, this returns void*, so the result must be wrapped with new
        /// IntPtr(ptr) before it can be passed where an IntPtr sheet is expected.
        /// </summary>
        [DllImport( "anpn2.dll", EntryPoint = "#200", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        public unsafe static extern void*
            PN2_AddSheet( IntPtr session, double width, double length );
        /// <summary>
        /// The four gaps are all doubles, so argument order is the only guard. It is left, right,
        /// bottom, top, and swapping two gaps compiles but changes which side each applies to.
        /// </summary>
        [DllImport( "anpn2.dll", EntryPoint = "#16", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        public unsafe static extern int
            PN2_SheetAddBorderGaps( IntPtr session, IntPtr sheet, double left_gap, double right_gap, double bottom_gap, double top_gap );
        /// <summary>
        /// Adds a polygon of defect_nb_point contiguous points to an existing sheet handle.
        /// </summary>
        [DllImport( "anpn2.dll", EntryPoint = "#17", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        public unsafe static extern int
            PN2_SheetAddDefect( IntPtr session, IntPtr sheet, PN2_Point* defect_points, int defect_nb_point );


        /// <summary>
        /// The orientation factories return PN2_Orientation by value, so its fields are filled in
        /// by the library rather than set by hand.
        /// </summary>
        [DllImport( "anpn2.dll", EntryPoint = "#309", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        public static extern PN2_Orientation
            PN2_CreateOrientation( double angle );
        [DllImport( "anpn2.dll", EntryPoint = "#10", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        public static extern PN2_Orientation
            PN2_CreateRangeOrientation( double angle, double tolerance );
        [DllImport( "anpn2.dll", EntryPoint = "#11", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        public static extern PN2_Orientation
            PN2_CreateXFlippedOrientation( double angle );
        [DllImport( "anpn2.dll", EntryPoint = "#12", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        public static extern PN2_Orientation
            PN2_CreateXFlippedRangeOrientation( double angle, double tolerance );

        /// <summary>
        /// flip is marshalled as a 4-byte BOOL because of UnmanagedType.Bool.
        /// </summary>
        [DllImport( "anpn2.dll", EntryPoint = "#313", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        public static extern PN2_Orientation
            PN2_CreateFreeOrientation( [MarshalAs( UnmanagedType.Bool )] bool flip );


        /// <summary>
        /// ors points at nb_orientations allowed orientations for the part. The returned part
        /// handle is what the nesting calls take in their parts arrays.
        /// </summary>
        [DllImport( "anpn2.dll", EntryPoint = "#13", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        public unsafe static extern IntPtr
            PN2_AddPart( IntPtr session, IntPtr shape, PN2_Orientation* ors, int nb_orientations );
        /// <summary>
        /// Returns an int rather than a handle; parts is a caller-supplied IntPtr buffer, which
        /// needs room for quantity handles if the native side writes one per copy.
        /// </summary>
        [DllImport( "anpn2.dll", EntryPoint = "#14", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        public unsafe static extern int
            PN2_AddSeveralParts( IntPtr session, IntPtr shape, PN2_Orientation* ors, int nb_orientations,
                                 int quantity, IntPtr* parts );


        [DllImport( "anpn2.dll", EntryPoint = "#43", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        public static extern int
            PN2_PartSetPriority( IntPtr session, IntPtr part, int priority );

        /// <summary>
        /// Bound by exported name rather than by ordinal, as are PN2_ShapeSetCommonCutType,
        /// PN2_PricedNest and PN2_Shake.
        /// </summary>
        [DllImport( "anpn2.dll", EntryPoint = "PN2_SetCommonCutDistance", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        public static extern int
            PN2_SetCommonCutDistance( IntPtr session, double common_cut_distance );

        /// <summary>
        /// Crosses to native code as a 4-byte int, so the numeric values must stay equal to the
        /// native constants.
        /// </summary>
        public enum PN2_CommonCutType {
            PN2_CommonCut_None = 0,
            PN2_CommonCut_TwoSameShapes = 1,
            PN2_CommonCut_ManySameShapes = 2
        }

        [DllImport( "anpn2.dll", EntryPoint = "PN2_ShapeSetCommonCutType", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        public static extern int
            PN2_ShapeSetCommonCutType( IntPtr session, IntPtr shape, PN2_CommonCutType type );


        /// <summary>
        /// parts holds nb_parts part handles, and time is passed straight to the library. The
        /// returned result handle is what the result queries, PN2_NestMore, PN2_Shake, PN2_Spread,
        /// PN2_Compact and PN2_DrawSvg take.
        /// </summary>
        [DllImport( "anpn2.dll", EntryPoint = "#18", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        public unsafe static extern IntPtr
            PN2_Nest( IntPtr session, IntPtr sheet, IntPtr* parts, int nb_parts, double time );
        /// <summary>
        /// parts, ors and pos share the single count nb_parts, so they are read as parallel arrays
        /// of the same length.
        /// </summary>
        [DllImport( "anpn2.dll", EntryPoint = "#19", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        public unsafe static extern IntPtr
            PN2_PreNest( IntPtr session, IntPtr sheet, IntPtr* parts, PN2_Orientation* ors,
                         PN2_Point* pos, int nb_parts );
        /// <summary>
        /// Starts from an existing result handle instead of a sheet and takes further parts to
        /// place.
        /// </summary>
        [DllImport( "anpn2.dll", EntryPoint = "#20", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        public unsafe static extern IntPtr
            PN2_NestMore( IntPtr session, IntPtr result, IntPtr* parts, int nb_parts, double time );

        /// <summary>
        /// Adds a prices array beside parts, read with the same nb_parts count.
        /// </summary>
        [DllImport( "anpn2.dll", EntryPoint = "PN2_PricedNest", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        public unsafe static extern IntPtr
            PN2_PricedNest( IntPtr session, IntPtr sheet, IntPtr* parts, int* prices, int nb_parts, double time );


        /// <summary>
        /// length and nb_nested are outputs, so the caller passes addresses of locals that the
        /// library writes.
        /// </summary>
        [DllImport( "anpn2.dll", EntryPoint = "#21", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        public unsafe static extern int
            PN2_GetResultInfos( IntPtr session, IntPtr result, double* length, int* nb_nested );
        /// <summary>
        /// pos and o are outputs describing where and how the given part handle lies in the result.
        /// </summary>
        [DllImport( "anpn2.dll", EntryPoint = "#22", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        public unsafe static extern int
            PN2_GetNestedPart( IntPtr session, IntPtr result, IntPtr part, PN2_Point* pos, PN2_Orientation* o );

        [DllImport( "anpn2.dll", EntryPoint = "PN2_Shake", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        public unsafe static extern int
            PN2_Shake( IntPtr session, IntPtr result, double time );

        /// <summary>
        /// error_message and out_id are StringBuilder buffers marshalled as ANSI, and the native
        /// side writes into them, so their capacity must be set before the call. The port is passed
        /// as a string rather than a number.
        /// </summary>
        [DllImport( "anpn2.dll", EntryPoint = "#2001", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        public unsafe static extern IntPtr
            PN2_HttpMultiNest( IntPtr session, IntPtr* sheets, int nb_sheets, int* sheet_quantities, IntPtr* parts, int nb_parts, double time, [MarshalAs( UnmanagedType.LPStr )] string server_address, [MarshalAs( UnmanagedType.LPStr )] string port, [MarshalAs( UnmanagedType.LPStr )] string login, [MarshalAs( UnmanagedType.LPStr )] StringBuilder error_message, [MarshalAs( UnmanagedType.LPStr )] StringBuilder out_id );

        /// <summary>
        /// sheet_quantities is read with nb_sheets, one quantity per entry of sheets.
        /// </summary>
        [DllImport( "anpn2.dll", EntryPoint = "#204", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        public unsafe static extern IntPtr
            PN2_MultiNest( IntPtr session, IntPtr* sheets, int nb_sheets, int* sheet_quantities, IntPtr* parts, int nb_parts, double time );
        /// <summary>
        /// nb_parts_on_sheet gives one count per sheet. parts, ors and pos carry no count of their
        /// own, so their length follows from those per-sheet counts.
        /// </summary>
        [DllImport( "anpn2.dll", EntryPoint = "#215", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        public unsafe static extern IntPtr
            PN2_MultiPreNest( IntPtr session, int nb_sheets, IntPtr* sheets, int* nb_parts_on_sheet, IntPtr* parts, PN2_Orientation* ors, PN2_Point* pos );
        /// <summary>
        /// Continues from an existing multi-result handle with the same sheet, quantity and parts
        /// arrays as PN2_MultiNest.
        /// </summary>
        [DllImport( "anpn2.dll", EntryPoint = "#213", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        public unsafe static extern IntPtr
            PN2_MultiNestMore( IntPtr session, IntPtr multi_result, IntPtr* sheets, int nb_sheets, int* sheet_quantities, IntPtr* parts, int nb_parts, double time );
        [DllImport( "anpn2.dll", EntryPoint = "#214", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        public unsafe static extern IntPtr
            PN2_CompleteMultiResultWithFillerParts( IntPtr session, IntPtr multi_result, IntPtr* parts, int nb_parts, double time );

        /// <summary>
        /// spread_until_sheet_length has no MarshalAs, so it crosses as a 4-byte BOOL, the default
        /// for bool parameters.
        /// </summary>
        [DllImport( "anpn2.dll", EntryPoint = "#211", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        public static extern IntPtr
            PN2_Spread( IntPtr session, IntPtr result, bool spread_until_sheet_length, double time );

        [DllImport( "anpn2.dll", EntryPoint = "#113", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        public static extern IntPtr
            PN2_Compact( IntPtr session, IntPtr result, int type, double time );

        /// <summary>
        /// The count written to nb_sheets bounds multi_index in PN2_GetResult.
        /// </summary>
        [DllImport( "anpn2.dll", EntryPoint = "#205", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        public unsafe static extern int
            PN2_GetMultiResultInfos( IntPtr session, IntPtr multi_result, int* nb_sheets );
        /// <summary>
        /// Returns a handle and also writes a second handle through sheet_result, so the caller
        /// supplies the address of an IntPtr local.
        /// </summary>
        [DllImport( "anpn2.dll", EntryPoint = "#206", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        public unsafe static extern IntPtr
            PN2_GetResult( IntPtr session, IntPtr multi_result, int multi_index, IntPtr* sheet_result );

        /// <summary>
        /// The bool return defaults to a 4-byte BOOL.
        /// </summary>
        [DllImport( "anpn2.dll", EntryPoint = "#209", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        public static extern bool
            PN2_IsSameNesting( IntPtr session, IntPtr r1, IntPtr r2 );


        [DllImport( "anpn2.dll", EntryPoint = "#36", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        public static extern int
            PN2_SetOutputReportFile( IntPtr session, [MarshalAs( UnmanagedType.LPStr )] string file_name );

        [DllImport( "anpn2.dll", EntryPoint = "#23", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        public static extern int
            PN2_DrawSvg( IntPtr session, IntPtr result, [MarshalAs( UnmanagedType.LPStr )] string file_name );
        [DllImport( "anpn2.dll", EntryPoint = "#208", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        public static extern int
            PN2_DrawMultiSvg( IntPtr session, IntPtr multi_result, [MarshalAs( UnmanagedType.LPStr )] string file_name );


        /// <summary>
        /// stop_data and update_data are raw pointers, so the memory they point at must not move or
        /// be freed while native code can still read it. The delegates follow the lifetime rule
        /// noted on their types.
        /// </summary>
        [DllImport( "anpn2.dll", EntryPoint = "#25", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        public unsafe static extern int
            PN2_SetSessionCallbacks( IntPtr session, [MarshalAs( UnmanagedType.FunctionPtr )] PN2_StopNesting fstop, bool* stop_data, [MarshalAs( UnmanagedType.FunctionPtr )] PN2_MultiUpdateBest fupdate, bool* update_data );

        /// <summary>
        /// Same signature as PN2_SetSessionCallbacks, bound to a separate ordinal for the
        /// multi-nest variant.
        /// </summary>
        [DllImport( "anpn2.dll", EntryPoint = "#210", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        public unsafe static extern int
            PN2_SetSessionMultiCallbacks( IntPtr session, [MarshalAs( UnmanagedType.FunctionPtr )] PN2_StopNesting fstop, bool* stop_data, [MarshalAs( UnmanagedType.FunctionPtr )] PN2_MultiUpdateBest fupdate, bool* update_data );

        [DllImport( "anpn2.dll", EntryPoint = "#26", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        public static extern int
            PN2_SetSessionNbThreads( IntPtr session, int nb_threads );


        /// <summary>
        /// Returns a raw native pointer rather than a string. The marshaller neither converts nor
        /// frees it, so the caller must read it, for example with Marshal.PtrToStringAnsi.
        /// </summary>
        [DllImport( "anpn2.dll", EntryPoint = "#24", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        public static extern IntPtr
            PN2_ErrorMessage( int error_code );




        /// <summary>
        /// The PN2I_ imports work on an editable nesting object built on one sheet handle, which is
        /// released through PN2I_DeleteNesting.
        /// </summary>
        [DllImport( "anpn2.dll", EntryPoint = "#400", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        public static extern IntPtr
            PN2I_CreateNesting( IntPtr session, IntPtr sheet );
        [DllImport( "anpn2.dll", EntryPoint = "#401", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        public static extern int
            PN2I_DeleteNesting( IntPtr session, IntPtr nesting );

        [DllImport( "anpn2.dll", EntryPoint = "#405", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        public static extern int
            PN2I_NestPart( IntPtr session, IntPtr nesting, IntPtr part, PN2_Orientation o, PN2_Point pos );
        /// <summary>
        /// parts, ors and pos are parallel arrays of nb_parts entries, matching the single-part
        /// PN2I_NestPart.
        /// </summary>
        [DllImport( "anpn2.dll", EntryPoint = "#406", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        public unsafe static extern int
            PN2I_NestParts( IntPtr session, IntPtr nesting, IntPtr* parts, PN2_Orientation* ors, PN2_Point* pos, int nb_parts );
        [DllImport( "anpn2.dll", EntryPoint = "#407", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        public static extern int
            PN2I_RemovePart( IntPtr session, IntPtr nesting, IntPtr part );
        /// <summary>
        /// parts holds nb_parts part handles to take out of the nesting.
        /// </summary>
        [DllImport( "anpn2.dll", EntryPoint = "#408", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        public unsafe static extern int
            PN2I_RemoveParts( IntPtr session, IntPtr nesting, IntPtr* parts, int nb_parts );

        [DllImport( "anpn2.dll", EntryPoint = "#402", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        public static extern int
            PN2I_TryNestPart( IntPtr session, IntPtr nesting, IntPtr part, PN2_Orientation o, PN2_Point pos );
        /// <summary>
        /// found_position is an output that the library writes with the position it reports, so the
        /// caller passes the address of a PN2_Point local.
        /// </summary>
        [DllImport( "anpn2.dll", EntryPoint = "#403", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        public unsafe static extern int
            PN2I_TryNestPartAround( IntPtr session, IntPtr nesting, IntPtr part, PN2_Orientation o, PN2_Point pos, PN2_Point* found_position );
        /// <summary>
        /// Takes both a starting and an objective position plus an int flag, and reports the
        /// outcome through found_position, which the caller must supply as a writable PN2_Point.
        /// </summary>
        [DllImport( "anpn2.dll", EntryPoint = "#404", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        public unsafe static extern int
            PN2I_TrySqueezePart( IntPtr session, IntPtr nesting, IntPtr part, PN2_Orientation o, PN2_Point starting_position, PN2_Point objective_position, int slide_on_contacts, PN2_Point* found_position );

        [DllImport( "anpn2.dll", EntryPoint = "#409", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
        public static extern int
            PN2I_DrawSvg( IntPtr session, IntPtr nesting, [MarshalAs( UnmanagedType.LPStr )] string file_name );
    }

    #endregion
}
