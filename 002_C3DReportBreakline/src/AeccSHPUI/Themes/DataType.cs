namespace AeccSHPUI.Themes
{

    /// <summary>
    /// This enum can be used to specify the datatype of a theme or theme field.
    /// </summary>    
    public enum DataType
    {
        /// <summary>
        /// For attribute class Boolean, NetworkStructure
        /// </summary>
        Boolean,

        /// <summary>
        /// For attribute classes Byte, FeatureLineCode, ParcelCode, PointCode, SampleLineCode, SubassemblyCode
        /// </summary>
        Byte,

        /// <summary>
        /// For attribute class Date
        /// </summary>
        DateTime,

        /// <summary>
        /// For attribute class Decimal
        /// </summary>
        Decimal,

        /// <summary>
        /// For attribute class Double
        /// </summary>
        Double,

        /// <summary>
        /// For attribute class Int16
        /// </summary>
        Int16,

        /// <summary>
        /// For attribute classes Alignment, AlignmentCode, AlignmentLabel, AlignmentRef, AlignmentSegmentCode, Enumeration, Int32, ProfileCode, ProfileLabel, ProfileRef, Surface, SurfaceArea, SurfaceContour, SurfaceCrossSection, SurfaceFeatureLineCode, SurfaceFormatCode, SurfaceLength, SurfaceMaximum, SurfaceMaximumX, SurfaceMaximumY, SurfaceMaximumZ, SurfaceMean, SurfaceMeanX, SurfaceMeanY, SurfaceMeanZ, SurfaceMedian, SurfaceMedianX, SurfaceMedianY, SurfaceMedianZ, SurfacePointCode, SurfaceStyleCode, SurfaceVolumeBase, SurfaceVolumeTop
        /// </summary>
        Int32,

        /// <summary>
        /// For attribute class Int64
        /// </summary>
        Int64,

        /// <summary>
        /// For attribute classes PressureNetworkPartReference, PressureNetworkPartStructureRef
        /// </summary>
        Single,

        /// <summary>
        /// All other attribute type or for a text column as in an AutoCAD Table
        /// </summary>
        String,

        /// <summary>
        /// For a blocks (arrays) of small amounts of data
        /// </summary>
        BLOB,

        /// <summary>
        /// For a blocks (arrays) of very large amounts of data
        /// </summary>
        CLOB,
    }
}
