/* Stand-in for the YM face SDK YMDll\libFaceSDK.dll (FaceSDK.cs): there is no licence here, so licence init always
   answers RS_ERR_INVALID_LICENSE (1); every other call refuses with RS_ERR_NOT_INITIALIZED (3) and zeroes its outputs. */
#include <stddef.h>

enum { RS_ERR_INVALID_LICENSE = 1, RS_ERR_NOT_INITIALIZED = 3 };

int rsGetFaceSDKVersion(const char **version) { *version = "libFaceSDK stand-in"; return 0; }
int rsGetFaceSDKLicenseDeviceKey(const char *lic, char *key) { (void)lic; if (key) *key = 0; return RS_ERR_INVALID_LICENSE; }
int rsInitFaceSDKLicense(void **handle, void *params) { (void)params; *handle = NULL; return RS_ERR_INVALID_LICENSE; }
int rsUnInitFaceSDKLicense(void **handle) { *handle = NULL; return RS_ERR_NOT_INITIALIZED; }
int rsInitFaceDetect(void *sdk, void *params, void **fd) { (void)sdk; (void)params; *fd = NULL; return RS_ERR_NOT_INITIALIZED; }
int rsRunFaceDetect(void *fd, void *img, void *result)
{
    (void)fd; (void)img;
    if (result) { *(int *)result = 0; *(void **)((char *)result + sizeof(void *)) = NULL; }
    return RS_ERR_NOT_INITIALIZED;
}
int rsUnInitFaceDetect(void *sdk, void **fd) { (void)sdk; *fd = NULL; return RS_ERR_NOT_INITIALIZED; }
int rsInitFaceQuality(void *sdk, void **fq) { (void)sdk; *fq = NULL; return RS_ERR_NOT_INITIALIZED; }
int rsGetFaceQualityScore(void *fq, void *img, void *face, float *score) { (void)fq; (void)img; (void)face; *score = 0; return RS_ERR_NOT_INITIALIZED; }
int rsUnInitFaceQuality(void *sdk, void **fq) { (void)sdk; *fq = NULL; return RS_ERR_NOT_INITIALIZED; }
int rsInitFaceRecognition(void *sdk, void **fr) { (void)sdk; *fr = NULL; return RS_ERR_NOT_INITIALIZED; }
int rsGetFaceRecognitionFeature(void *fr, void *img, void *face, void *feature) { (void)fr; (void)img; (void)face; (void)feature; return RS_ERR_NOT_INITIALIZED; }
int rsGetTwoFaceRecognitionFeature(void *fr, void *img, void *face, void *normal, void *mask) { (void)fr; (void)img; (void)face; (void)normal; (void)mask; return RS_ERR_NOT_INITIALIZED; }
int rsGetFaceRecognitionFeatureSimilarity(void *fr, float *params) { (void)fr; *params = 0; return RS_ERR_NOT_INITIALIZED; }
int rsUnInitFaceRecognition(void *sdk, void **fr) { (void)sdk; *fr = NULL; return RS_ERR_NOT_INITIALIZED; }
