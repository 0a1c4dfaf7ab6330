/* Stand-in for the HQ vendor library FaceGateApi.dll (scan, logon, firmware upgrade), for FaceHQ.cs on Linux.
   FACEGATE_DEVICES="ip:port[:devid],..." lists the HQ stand-ins: a scan reports the ones that accept a TCP
   connection; logon asks the stand-in (HTTP POST /action/GetSysParam with Basic auth) whether the password is right. */
#include <arpa/inet.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/time.h>
#include <unistd.h>

typedef int (*server_find_cb)(int, const char *, const char *, unsigned char *, int, int, const char *, const char *,
                              const char *, const char *, int, int, int, int);
typedef int (*file_cb)(void *, int, int, int);

typedef struct { char ip[64]; int port; } logon_t;

static volatile int g_inited;
static file_cb g_file_cb;

/* Finds entry ip[:port] in FACEGATE_DEVICES; fills the HTTP port and device id. */
static int find_device(const char *ip, int *port, int *devid)
{
    const char *env = getenv("FACEGATE_DEVICES");
    char want[64], host[64];
    int p;
    if (!env) return 0;
    snprintf(want, sizeof want, "%s", ip);
    char *colon = strchr(want, ':');
    int want_port = colon ? atoi(colon + 1) : 0;
    if (colon) *colon = 0;
    for (const char *e = env; *e;)
    {
        int d = 0, n = 0;
        if (sscanf(e, "%63[^:,]:%d%n", host, &p, &n) >= 2)
        {
            if (e[n] == ':') sscanf(e + n + 1, "%d", &d);
            if (!strcmp(host, want) && (!want_port || want_port == p)) { *port = p; *devid = d; return 1; }
        }
        const char *next = strchr(e, ',');
        if (!next) break;
        e = next + 1;
    }
    return 0;
}

static int connect_to(const char *ip, int port, int timeout_ms)
{
    struct sockaddr_in a = {0};
    struct timeval tv = {timeout_ms / 1000, (timeout_ms % 1000) * 1000};
    int s = socket(AF_INET, SOCK_STREAM, 0);
    a.sin_family = AF_INET;
    a.sin_port = htons((unsigned short)port);
    if (s < 0 || inet_pton(AF_INET, ip, &a.sin_addr) != 1) { if (s >= 0) close(s); return -1; }
    setsockopt(s, SOL_SOCKET, SO_RCVTIMEO, &tv, sizeof tv);
    setsockopt(s, SOL_SOCKET, SO_SNDTIMEO, &tv, sizeof tv);
    if (connect(s, (struct sockaddr *)&a, sizeof a) != 0) { close(s); return -1; }
    return s;
}

static void base64(const char *in, char *out)
{
    static const char t[] = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
    size_t n = strlen(in), i;
    for (i = 0; i + 2 < n; i += 3, out += 4)
    {
        unsigned v = (unsigned char)in[i] << 16 | (unsigned char)in[i + 1] << 8 | (unsigned char)in[i + 2];
        out[0] = t[v >> 18]; out[1] = t[v >> 12 & 63]; out[2] = t[v >> 6 & 63]; out[3] = t[v & 63];
    }
    if (i < n)
    {
        unsigned v = (unsigned char)in[i] << 16 | (i + 1 < n ? (unsigned char)in[i + 1] << 8 : 0);
        out[0] = t[v >> 18]; out[1] = t[v >> 12 & 63]; out[2] = i + 1 < n ? t[v >> 6 & 63] : '='; out[3] = '=';
        out += 4;
    }
    *out = 0;
}

void FACE_GATE_Init(unsigned short port, void *logon_cb, void *msg_cb, const char *local_addr)
{
    (void)port; (void)logon_cb; (void)msg_cb; (void)local_addr;
    g_inited = 1;
}

void FACE_GATE_UnInit(void) { g_inited = 0; g_file_cb = NULL; }

int FACE_GATE_FileMsgCallback(file_cb cb) { g_file_cb = cb; return 1; }

int FACE_GATE_SearchAllServer(int wait_ms, server_find_cb cb)
{
    const char *env = getenv("FACEGATE_DEVICES");
    char host[64], name[96], shown[80];
    int found = 0, port;
    if (!g_inited || !cb || !env) return 0;
    for (const char *e = env; *e;)
    {
        int devid = 0, n = 0;
        if (sscanf(e, "%63[^:,]:%d%n", host, &port, &n) >= 2)
        {
            if (e[n] == ':') sscanf(e + n + 1, "%d", &devid);
            int s = connect_to(host, port, wait_ms > 0 && wait_ms < 1000 ? wait_ms : 1000);
            if (s >= 0)
            {
                struct in_addr a;
                unsigned char mac[6] = {0x02, 0x00};
                inet_pton(AF_INET, host, &a);
                memcpy(mac + 2, &a, 4);
                close(s);
                /* The project uses the reported IP as DevIP and pastes it into http://{ip}/action/..., so a
                   non-80 web port travels with it. */
                if (port == 80) snprintf(shown, sizeof shown, "%s", host); else snprintf(shown, sizeof shown, "%s:%d", host, port);
                snprintf(name, sizeof name, "HQFace-%s", shown);
                cb(1, name, shown, mac, port, 9876, "255.0.0.0", "127.0.0.1", "", "", 0, devid, ++found, devid);
            }
        }
        const char *next = strchr(e, ',');
        if (!next) break;
        e = next + 1;
    }
    return found;
}

int FACE_GATE_LogonServer(const char *ip, unsigned short port, const char *user, const char *pwd, void **handle)
{
    char cred[256], auth[344], req[512], resp[64] = {0};
    int http_port, devid;
    (void)port;
    if (!g_inited || !ip || !handle) return 0;
    if (!find_device(ip, &http_port, &devid)) return 0;
    char host[64];
    snprintf(host, sizeof host, "%s", ip);
    if (strchr(host, ':')) *strchr(host, ':') = 0;
    int s = connect_to(host, http_port, 3000);
    if (s < 0) return 0;
    snprintf(cred, sizeof cred, "%s:%s", user ? user : "", pwd ? pwd : "");
    base64(cred, auth);
    int n = snprintf(req, sizeof req, "POST /action/GetSysParam HTTP/1.0\r\nHost: %s:%d\r\nAuthorization: Basic %s\r\n"
                     "Content-Type: text/plain\r\nContent-Length: 2\r\n\r\n{}", host, http_port, auth);
    int ok = send(s, req, n, 0) == n && recv(s, resp, sizeof resp - 1, 0) > 0 && !strncmp(strchr(resp, ' ') ? strchr(resp, ' ') : "", " 200", 4);
    close(s);
    if (!ok) return -1;
    logon_t *h = calloc(1, sizeof *h);
    snprintf(h->ip, sizeof h->ip, "%s", host);
    h->port = http_port;
    *handle = h;
    return 1;
}

int FACE_GATE_LogoffServer(void *handle) { (void)handle; return 1; }

typedef struct { void *h; char *file; } upgrade_t;

/* Progress codes as UpGrade_CBK reads them: 108 bad path, 109 progress (count, done) in KiB, 103 finished. */
static void *upgrade_run(void *arg)
{
    upgrade_t *u = arg;
    FILE *f = fopen(u->file, "rb");
    if (!f) { if (g_file_cb) g_file_cb(u->h, 108, 0, 0); goto done; }
    fseek(f, 0, SEEK_END);
    long kib = (ftell(f) + 1023) / 1024;
    fseek(f, 0, SEEK_SET);
    char buf[65536];
    long sent = 0;
    size_t r;
    while ((r = fread(buf, 1, sizeof buf, f)) > 0 && g_inited && g_file_cb)
    {
        sent += (long)(r + 1023) / 1024;
        if (sent < kib) g_file_cb(u->h, 109, (int)kib, (int)sent);
        usleep(20000);
    }
    fclose(f);
    if (g_inited && g_file_cb) g_file_cb(u->h, 103, (int)kib, (int)kib);
done:
    free(u->file);
    free(u);
    return NULL;
}

int FACE_GATE_FileUpGrade(void *handle, int type, const char *file)
{
    pthread_t t;
    (void)type;
    if (!g_inited || !handle || !file) return 0;
    upgrade_t *u = malloc(sizeof *u);
    u->h = handle;
    u->file = strdup(file);
    if (pthread_create(&t, NULL, upgrade_run, u) != 0) { free(u->file); free(u); return 0; }
    pthread_detach(t);
    return 1;
}
