/*
 * Lazily creates one process-wide holder for the face SDK. Its private constructor reads the
 * license file, initializes the license, then initializes the detection, quality and recognition
 * engines, each built on the license handle. A non-zero return at any step logs the code and
 * stops, leaving the later handles at IntPtr.Zero and InitSuceess false. The finalizer releases
 * quality, recognition and detection before the license.
 */
using QuameNex.Common;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace QuameNex.Bll.Face.YMFaceSDK
{
    /// <summary>
    /// SDKHlper类：主要用于内部License初始化，获取三个工作句柄（fdHandle人脸检测句柄、fqHandle人脸质量句柄、frHandle人脸特征识别句柄）
    /// </summary>
    public class SDKHelper
    {
        #region 对象定义
        /// <summary>
        /// 对象锁
        /// </summary>
        private static object locker = new object();
        /// <summary>
        /// 对象实例
        /// </summary>
        private static SDKHelper _Instance;
        /// <summary>
        /// Set only after all four initialization calls return 0.
        /// </summary>
        private bool InitSuceess = false;
        #endregion

        #region 获取SDK公共句柄
        /// <summary>
        /// FaceSDK License句柄，后续算法接口使用时要求获取到此句柄
        /// </summary>
        private IntPtr sdkHandle = IntPtr.Zero;

        /// <summary>
        /// Face Detect句柄，后续算法接口使用时要求获取到此句柄
        /// </summary>
        private IntPtr fdHandle = IntPtr.Zero;

        /// <summary>
        /// Face Quality句柄，后续算法接口使用时要求获取到此句柄
        /// </summary>
        private IntPtr fqHandle = IntPtr.Zero;

        /// <summary>
        /// Face Recogntition句柄，后续算法接口使用时要求获取到此句柄
        /// </summary>
        private IntPtr frHandle = IntPtr.Zero;
        #endregion

        #region 获取对象实例
        /// <summary>
        /// 程序启动以后，SDKHelper内部会自动捕获SDK句柄。
        /// </summary>
        private SDKHelper()
        {
            #region 1.FaceSDK初始化
            #region 获取SDK版本信息
            IntPtr sdkVersion;
            FaceSDK.rsGetFaceSDKVersion(out sdkVersion);
            Marshal.PtrToStringAnsi(sdkVersion);
            #endregion

            #region Face SDK授权初始化
            //配置授权文件
            string licpath = "./YMDll/license.lic";

            // The license is read with the system default encoding and leading whitespace removed;
            // a missing or unreadable file throws out of the constructor, so Instance rethrows and
            // _Instance stays null for the next attempt.
            string lic = "";
            using (StreamReader sr = new StreamReader(licpath, Encoding.Default))
            {
                lic = sr.ReadToEnd();
                lic = lic.TrimStart();
            }
            // licContentLen is the character count after trimming; the auth content is passed
            // empty with length 0.
            RSLicInitParams licContent = new RSLicInitParams()
            {
                licContent = lic,
                licContentLen = lic.Length,
                licAuthContent = "",
                licAuthContentLen = 0
            };

            //初始化FaceSDK License
            sdkHandle = new IntPtr();

            // A non-zero code ends construction here, so no engine handle is created.
            int ret = FaceSDK.rsInitFaceSDKLicense(out sdkHandle, ref licContent);
            if (ret != 0)
            {
                LogHelper.logger.Error($"YMFaceSDK初始化失败：{ret}");
                return;
            }
            #endregion
            #endregion

            #region 2.FaceDetect初始化
            fdHandle = new IntPtr();
            //p.s：在初始化人脸检测运行环境时至于输入NULL表示用默认配置，也可以在芸面DLL目录下创建配置文件“FaceDetect_Configuration.xml”然后添加自己配置项
            RSFaceDetectInitParams params_fdInit = new RSFaceDetectInitParams()
            {
                scale = 80,     //影响检测人脸算法的运行速度，值越大检测速度越快，检测效果越不稳定（建议置于80）；默认值60
                maxDetectFaceNum = 10     //设置单张图片中将要检测的最大人脸数，默认值20。
            };
            // Detection takes the license handle created above, which fixes the order of these
            // steps.
            ret = FaceSDK.rsInitFaceDetect(sdkHandle, ref params_fdInit, out fdHandle);
            if (ret != 0)
            {
                LogHelper.logger.Error($"YMFaceSDK初始化失败：{ret}");
                return;
            }

            #endregion

            #region 3.FaceQuality初始化
            fqHandle = new IntPtr();
            ret = FaceSDK.rsInitFaceQuality(sdkHandle, out fqHandle);
            if (ret != 0)
            {
                LogHelper.logger.Error($"YMFaceSDK初始化失败：{ret}");
                return;
            }
            Shell.WriteLine("Face quality 初始化成功！");
            #endregion


            #region 4.FaceRecognition初始化
            frHandle = new IntPtr();
            //p.s：在初始化人脸特征识别运行环境时至于输入NULL表示用默认配置，也可以在芸面DLL目录下创建配置文件“FaceRecogn_Configuration.xml”然后添加自己配置项
            ret = FaceSDK.rsInitFaceRecognition(sdkHandle, out frHandle);
            if (ret != 0)
            {
                LogHelper.logger.Error($"YMFaceSDK初始化失败：{ret}");
                return;
            }
            #endregion
            InitSuceess = true;
        }
        #endregion

        #region 释放句柄资源
        /// <summary>
        /// 实现析构函数：在对象被销毁的时候会自动释放所有工作句柄
        /// </summary>
        ~SDKHelper()
        {
            try
            {
                // Release stops at the first non-zero code, skipping the remaining uninit calls
                // including the license. Exceptions are swallowed because one escaping a finalizer
                // would end the process.
                int ret = FaceSDK.rsUnInitFaceQuality(sdkHandle, out fqHandle);
                if (ret != 0)
                    return;
                ret = FaceSDK.rsUnInitFaceRecognition(sdkHandle, out frHandle);
                if (ret != 0)
                    return;
                ret = FaceSDK.rsUnInitFaceDetect(sdkHandle, out fdHandle);
                if (ret != 0)
                    return;
                FaceSDK.rsUnInitFaceSDKLicense(out sdkHandle);
            }
            catch { }
        }
        #endregion

        #region 一实例化对象
        /// <summary>
        /// 通过属性来实例化SDKHelper对象，保证SDKHelper唯一实例
        /// </summary>
        public static SDKHelper Instance
        {
            get
            {
                // Double-checked locking: the outer check skips the lock once an instance exists,
                // and the inner one stops a thread that waited on the lock from building a second
                // one. A constructor that returned early after a failed step still becomes the
                // instance and is never rebuilt.
                if (_Instance == null)
                {
                    lock (locker)
                    {
                        if (_Instance == null)
                        {
                            _Instance = new SDKHelper();
                        }
                    }
                }
                return _Instance;
            }
        }
        #endregion
    }
}
