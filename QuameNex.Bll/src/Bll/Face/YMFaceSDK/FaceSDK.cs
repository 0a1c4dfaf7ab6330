using System;
using System.Runtime.InteropServices;

namespace QuameNex.Bll.Face.YMFaceSDK
{
    #region SDK接口定义(FaceSDK.dll)
    /// <summary>
    /// 芸面SDK库
    /// </summary>
    public class FaceSDK
    {
        #region 获取SDK相关信息

        /// <summary>
        ///  获取SDK版本号
        /// </summary>
        /// <param name="sdkVersion">版本号</param>
        /// <returns>0成功，非0错误码</returns>
        [DllImport("YMDll\\libFaceSDK.dll", EntryPoint = "rsGetFaceSDKVersion", CallingConvention = CallingConvention.Cdecl)]
        public static extern int rsGetFaceSDKVersion(out IntPtr sdkVersion);

        #endregion

        #region License接口
        //APP集成需要调用License初始化licHandle句柄才可调用算法接口使用
        //本芸面接口中HANDLE定义为指针

        /// <summary>
        ///  获取SDK设备码
        /// </summary>
        /// <param name="licContent"></param>
        /// <param name="deviceKeyContent"></param>
        /// <returns>0成功，非0错误码</returns>
        [DllImport("YMDll\\libFaceSDK.dll", EntryPoint = "rsGetFaceSDKLicenseDeviceKey", CallingConvention = CallingConvention.Cdecl)]
        public static extern int rsGetFaceSDKLicenseDeviceKey(string licContent, IntPtr deviceKeyContent);


        /// <summary>
        /// 初始化FaceSDK License
        /// </summary>
        /// <param name="handle">FaceSDK License句柄，后续接口使用时需获取此句柄</param>
        /// <param name="authContent"></param>
        /// <returns>0成功，非0错误码</returns>
        [DllImport("YMDll\\libFaceSDK.dll", EntryPoint = "rsInitFaceSDKLicense", CallingConvention = CallingConvention.Cdecl)]
        public static extern int rsInitFaceSDKLicense(out IntPtr handle, ref RSLicInitParams authContent);

        /// <summary>
        /// 反初始化FaceSDK License
        /// </summary>
        /// <param name="handle">FaceSDK License句柄</param>
        /// <returns>0成功，非0错误码</returns>
        [DllImport("YMDll\\libFaceSDK.dll", EntryPoint = "rsUnInitFaceSDKLicense", CallingConvention = CallingConvention.Cdecl)]
        public static extern int rsUnInitFaceSDKLicense(out IntPtr handle);

        #endregion

        #region Face Detect接口
        /// <summary>
        /// 初始化Face Detect
        /// </summary>
        /// <param name="sdkHandle">FaceSDK License句柄</param>
        /// <param name="pFDInitParam">人脸检测初始化参数</param>
        /// <param name="pFDHandle">Face Detect句柄，后续算法接口使用时要求获取到此句柄，后续算法接口使用完毕后记得反初始化</param>
        [DllImport("YMDll\\libFaceSDK.dll", EntryPoint = "rsInitFaceDetect", CallingConvention = CallingConvention.Cdecl)]
        public static extern int rsInitFaceDetect(IntPtr sdkHandle, ref RSFaceDetectInitParams pFDInitParam, out IntPtr pFDHandle);

        /// <summary>
        /// 人脸检测
        /// </summary>
        /// <param name="fdHandle">Face Detect句柄</param>
        /// <param name="pSrcImg">输入图像</param>
        /// <param name="pFDResult">人脸检测结果</param>
        [DllImport("YMDll\\libFaceSDK.dll", EntryPoint = "rsRunFaceDetect", CallingConvention = CallingConvention.Cdecl)]
        public static extern int rsRunFaceDetect(IntPtr fdHandle, ref RSImage pSrcImg, ref RSFaceDetectResult pFDResult);

        /// <summary>
        /// 反初始化Face Detect
        /// </summary>
        /// <param name="sdkHandle">FaceSDK句柄</param>
        /// <param name="pFDHandle">Face Detect句柄</param>
        /// <returns>0成功，非0错误码</returns>
        [DllImport("YMDll\\libFaceSDK.dll", EntryPoint = "rsUnInitFaceDetect", CallingConvention = CallingConvention.Cdecl)]
        public static extern int rsUnInitFaceDetect(IntPtr sdkHandle, out IntPtr pFDHandle);

        #endregion

        #region Face Quality接口
        /// <summary>
        /// 初始化Face Quality
        /// </summary>
        /// <param name="sdkHandle">FaceSDK句柄</param>
        /// <param name="pFQHandle">Face Quality句柄，后续算法接口使用时要求获取到此句柄，后续算法接口使用完毕后记得反初始化</param>
        /// <returns>0成功，非0错误码</returns>
        [DllImport("YMDll\\libFaceSDK.dll", EntryPoint = "rsInitFaceQuality", CallingConvention = CallingConvention.Cdecl)]
        public static extern int rsInitFaceQuality(IntPtr sdkHandle, out IntPtr pFQHandle);

        /// <summary>
        /// 进行选择最优关键帧/是否活体采集判定/采集前质量评估回分抓拍质量评分及评分细节
        /// </summary>
        /// <param name="fqHandle">Face Quality句柄</param>
        /// <param name="pSrcImg">输入图像</param>
        /// <param name="pFaceInfo">根据人脸检测获取到的信息计算评分</param>
        /// <param name="pFQScore">分抓拍质量评分及评分细节</param>
        /// <returns>0成功，非0错误码</returns>
        [DllImport("YMDll\\libFaceSDK.dll", EntryPoint = "rsGetFaceQualityScore", CallingConvention = CallingConvention.Cdecl)]
        public static extern int rsGetFaceQualityScore(IntPtr fqHandle, ref RSImage pSrcImg, ref RSFaceInfo pFaceInfo, ref RSFaceQualityScore pFQScore);

        /// <summary>
        /// 反初始化Face Quality
        /// </summary>
        /// <param name="sdkHandle">FaceSDK句柄</param>
        /// <param name="pFQHandle">Face Quality句柄</param>
        /// <returns>0成功，非0错误码</returns>
        [DllImport("YMDll\\libFaceSDK.dll", EntryPoint = "rsUnInitFaceQuality", CallingConvention = CallingConvention.Cdecl)]
        public static extern int rsUnInitFaceQuality(IntPtr sdkHandle, out IntPtr pFQHandle);
        #endregion

        #region Face Recognition接口
        /// <summary>
        /// 初始化Face Recognition
        /// </summary>
        /// <param name="sdkHandle">FaceSDK句柄</param>
        /// <param name="pFRHandle">Face Recogntition句柄，后续算法接口使用时要求获取到此句柄，后续算法接口使用完毕后记得反初始化</param>
        /// <returns>0成功，非0错误码</returns>
        [DllImport("YMDll\\libFaceSDK.dll", EntryPoint = "rsInitFaceRecognition", CallingConvention = CallingConvention.Cdecl)]
        public static extern int rsInitFaceRecognition(IntPtr sdkHandle, out IntPtr pFRHandle);

        /// <summary>
        /// 人脸特征值提取
        /// </summary>
        /// <param name="frHandle">Face Recognition句柄</param>
        /// <param name="pSrcImg">输入图像为灰度图像</param>
        /// <param name="pFaceInfo">人脸检测返回的结构体</param>
        /// <param name="pFRFeature">人脸特征值，1024字节，后续用于人脸特征值比较的接口使用</param>
        /// <returns>0成功，非0错误码</returns>
        [DllImport("YMDll\\libFaceSDK.dll", EntryPoint = "rsGetFaceRecognitionFeature", CallingConvention = CallingConvention.Cdecl)]
        public static extern int rsGetFaceRecognitionFeature(IntPtr frHandle, ref RSImage pSrcImg, ref RSFaceInfo pFaceInfo, ref RSFaceRecognitionFeature pFRFeature);

        /// <summary>
        /// 人脸特征值双提取
        /// </summary>
        /// <param name="frHandle">Face Recognition句柄</param>
        /// <param name="pSrcImg">输入图像为灰度图像</param>
        /// <param name="pFaceInfo">人脸检测返回的结构体</param>
        /// <param name="pFRFeatureNormal">正常协议:获取到正常协议的人脸特征值，1024字节，后续用于人脸特征值比较的接口使用</param>
        /// <param name="pFRFeatureMask">口罩协议:1024字节，后续用于人脸特征值比较的接口使用</param>
        /// <returns>0成功，非0错误码</returns>
        [DllImport("YMDll\\libFaceSDK.dll", EntryPoint = "rsGetTwoFaceRecognitionFeature", CallingConvention = CallingConvention.Cdecl)]
        public static extern int rsGetTwoFaceRecognitionFeature(IntPtr frHandle, ref RSImage pSrcImg, ref RSFaceInfo pFaceInfo, ref RSFaceRecognitionFeature pFRFeatureNormal, ref RSFaceRecognitionFeature pFRFeatureMask);

        /// <summary>
        /// 获取人脸相似度值
        /// </summary>
        /// <param name="frHandle">Face Recognition句柄</param>
        /// <param name="pFRCompareParams">人脸特征值比较参数，包括两类人脸特征值，以及相似度值输出字段</param>
        /// <returns>0成功，非0错误码</returns>
        [DllImport("YMDll\\libFaceSDK.dll", EntryPoint = "rsGetFaceRecognitionFeatureSimilarity", CallingConvention = CallingConvention.Cdecl)]
        public static extern int rsGetFaceRecognitionFeatureSimilarity(IntPtr frHandle, ref RSFaceRecognitionCompareParams pFRCompareParams);

        /// <summary>
        /// 反初始化Face Recognition
        /// </summary>
        /// <param name="sdkHandle">FaceSDK句柄</param>
        /// <param name="pFRHandle">Face Recogntition句柄</param>
        /// <returns>0成功，非0错误码</returns>
        [DllImport("YMDll\\libFaceSDK.dll", EntryPoint = "rsUnInitFaceRecognition", CallingConvention = CallingConvention.Cdecl)]
        public static extern int rsUnInitFaceRecognition(IntPtr sdkHandle, out IntPtr pFRHandle);

        #endregion
    }
    #endregion
}
