/*
 * Interop types for a native face SDK: initialization and license inputs, image descriptors,
 * detection results with face boxes, landmarks and pose angles, quality scores, recognition
 * features with compare parameters, and the SDK's error codes. None of the structs has a
 * StructLayout attribute, so C# gives them sequential layout, with fields laid out in the order
 * they are declared.
 */
using System;
using System.Runtime.InteropServices;

namespace QuameNex.Bll.Face.YMFaceSDK
{
    public struct RSFaceDetectInitParams
    {
        public int scale;
        public int maxDetectFaceNum;
    }

    public struct RSFaceDetectResult
    {
        public int faceNum;
        /// <summary>
        /// Marshalling leaves this as a raw unmanaged address; any data behind it has to be read
        /// manually.
        /// </summary>
        public IntPtr faceInfoArray;
    }

    public struct RSFaceInfo
    {
        public RSRect rect;
        /// <summary>
        /// ByValArray with SizeConst 21 places 21 RSPoint values inline, which is 168 bytes of ints
        /// in the native layout.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 21)]
        public RSPoint[] landmark;
        public float yaw;
        public float pitch;
        public float roll;
    }

    public struct RSFaceQualityScore
    {
        public float qualityScore;
    }

    public struct RSFaceRecognitionCompareParams
    {
        public float similarity;
        public int index;
        public RSFaceRecognitionFeature featureA;
        [MarshalAs(UnmanagedType.LPArray)]
        public RSFaceRecognitionFeature[] featureBArray;
        public int featureBNum;
    }

    public struct RSFaceRecognitionFeature
    {
        /// <summary>
        /// Each feature is 512 floats stored inline, 2048 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
        public float[] feature;
    }

    public struct RSImage
    {
        public int width;
        public int height;
        public IntPtr data;
        public RSImgFormat format;
    }

    /// <summary>
    /// Explicit values fix each format code, so reordering members does not change the numbers
    /// passed to native code.
    /// </summary>
    public enum RSImgFormat
    {
        RS_IMG_FORMAT_GRAY = 0,
        RS_IMG_FORMAT_YUV_420SP = 1,
        RS_IMG_FORMAT_RGB_888 = 2
    }

    public struct RSLicInitParams
    {
        public int licContentLen;
        /// <summary>
        /// With no MarshalAs attribute, a string field uses the struct's default Ansi character set
        /// and marshals as a pointer to a null-terminated copy. The length goes in its own field.
        /// </summary>
        public string licContent;
        public int licAuthContentLen;
        public string licAuthContent;
    }

    public struct RSPoint
    {
        public int x;
        public int y;
    }

    public struct RSRect
    {
        public int x;
        public int y;
        public int width;
        public int height;
    }

    /// <summary>
    /// RS_SUCCESS is 0, and each error is a distinct positive code from 1 to 13.
    /// </summary>
    public enum RS_ERR_ENUM
    {
        RS_SUCCESS = 0,
        RS_ERR_INVALID_LICENSE = 1,
        RS_ERR_LICENSE_EXPIRED = 2,
        RS_ERR_NOT_INITIALIZED = 3,
        RS_ERR_BAD_ARGUMENTS = 4,
        RS_ERR_INVALID_HANDLE = 5,
        RS_ERR_INTERNAL = 6,
        RS_ERR_RUN_LOCK = 7,
        RS_ERR_NOT_SUPPORT_IR_SENSOR_TYPE = 8,
        RS_ERR_DEPTH_PREPROCESS_FAILURE = 9,
        RS_ERR_FACE_ID_EXIST = 10,
        RS_ERR_FACE_EXIST = 11,
        RS_ERR_DB_FULL = 12,
        RS_ERR_NOT_IN_DB = 13
    }
}
