/* Stand-in for LEDSender2010.dll, the LED screen SDK that TALSATOR (008) calls through DllImport (CLEDSender.cs).
 * A plain stand-in for the LED controller: it exports every function CLEDSender names, accepts the calls, builds
 * nothing on the wire, and records what would be shown. Each LED_SendToScreen / WSVR_SendToScreen / LED_SendToScreen2
 * appends one line to the file named by the environment variable LEDSENDER_LOG, or else to Log/LEDSender.txt beside
 * this library (the app's bin/):
 *   <time> SendToScreen host=<rmtHost> rmtPort=<port> locPort=<port> model=<modelType> root=<type> | Text:<str> | ...
 * Like the real SDK it refuses to send until LED_Startup has been called (the line then reads "SendToScreen refused").
 * Built as libLEDSender2010.so by TALSATOR.csproj and mapped by TALSATOR.dll.config. Strings arrive as UTF-8. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>

#define EXPORT __attribute__((visibility("default")))

/* the structs CLEDSender passes by ref (LEDSender.cs), natural alignment as the marshaller lays them out */
typedef struct {
    uint16_t devType, comSpeed, comPort, comFlow, locPort, rmtPort, srcAddr, dstAddr;
    char rmtHost[16];
    char wanName[32];
    uint32_t txTimeo, txRepeat, txMovewin, key;
    int32_t pkpLength;
} TDeviceParam;

typedef void (*TOnNotifyCallBack)(int index, int lparam);

typedef struct {
    uint32_t serialNo;
    TDeviceParam devParam;
    uint32_t wmHandle, wmMessage, wmLParam;
    uint32_t notifyMode;
    TOnNotifyCallBack notifyCallBack;
    int32_t modelType;
} TSenderParam;

typedef struct {
    uint32_t serialNo;
    TDeviceParam devParam;
    uint32_t wmHandle, wmMessage, wmLParam;
    uint32_t notifyMode;
    TOnNotifyCallBack notifyCallBack;
    char wsvrUserName[16], wsvrPassword[16], wsvrWanName[24], wsvrHost[64];
} TSenderParamEx;

typedef struct {
    uint32_t serialno;
    uint16_t notify, command;
    int32_t result, status;
    TDeviceParam param;
    uint32_t size;
    uint8_t buffer[512];
} TNotifyParam;

typedef struct { uint16_t wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds; } TSystemTime;

/* play trees: MakeRoot/MakeObject hand out a slot; Add* append "Kind:text" items to it */
#define SLOTS 64
typedef struct { int root; char *items; size_t len; int count; } Slot;
static Slot slots[SLOTS];
static int next_slot;
static int started;
static pthread_mutex_t mu = PTHREAD_MUTEX_INITIALIZER;

static int new_slot(int root)
{
    pthread_mutex_lock(&mu);
    int k = next_slot;
    next_slot = (next_slot + 1) % SLOTS;
    free(slots[k].items);
    slots[k].items = NULL; slots[k].len = 0; slots[k].count = 0; slots[k].root = root;
    pthread_mutex_unlock(&mu);
    return k;
}

static int add_item(int num, const char *kind, const char *text)
{
    if (num < 0 || num >= SLOTS) return -1;
    if (!text) text = "";
    pthread_mutex_lock(&mu);
    Slot *s = &slots[num];
    size_t n = strlen(kind) + strlen(text) + 5;
    s->items = realloc(s->items, s->len + n);
    int w = sprintf(s->items + s->len, " | %s:%s", kind, text);
    for (int i = 0; i < w; i++) if (s->items[s->len + i] == '\n' || s->items[s->len + i] == '\r') s->items[s->len + i] = ' ';
    s->len += w;
    int c = ++s->count;
    pthread_mutex_unlock(&mu);
    return c;
}

static void log_path(char *out, size_t n)
{
    const char *env = getenv("LEDSENDER_LOG");
    if (env && *env) { snprintf(out, n, "%s", env); return; }
    Dl_info info;
    char dir[4096] = ".";
    if (dladdr((void *)&log_path, &info) && info.dli_fname && strrchr(info.dli_fname, '/')) {
        snprintf(dir, sizeof dir, "%s", info.dli_fname);
        *strrchr(dir, '/') = 0;
        if (!*dir) strcpy(dir, "/");
    }
    char logdir[4200];
    snprintf(logdir, sizeof logdir, "%s/Log", dir);
    mkdir(logdir, 0777);
    snprintf(out, n, "%s/LEDSender.txt", logdir);
}

static int send_to_screen(const char *host, int rmtport, int locport, int model, int index)
{
    char path[4300], stamp[32];
    time_t t = time(NULL);
    strftime(stamp, sizeof stamp, "%Y-%m-%d %H:%M:%S", localtime(&t));
    log_path(path, sizeof path);
    pthread_mutex_lock(&mu);
    FILE *f = fopen(path, "a");
    int ok = started && index >= 0 && index < SLOTS;
    if (f) {
        if (!ok)
            fprintf(f, "%s SendToScreen refused host=%s index=%d (LED_Startup not called)\n", stamp, host, index);
        else
            fprintf(f, "%s SendToScreen host=%s rmtPort=%d locPort=%d model=%d root=%d%s\n", stamp, host, rmtport, locport,
                    model, slots[index].root, slots[index].items ? slots[index].items : "");
        fclose(f);
    }
    pthread_mutex_unlock(&mu);
    return ok ? 0 : -1;
}

static char *utf16_to_utf8(const uint8_t *s)
{
    size_t n = 0;
    if (!s) return strdup("");
    while (s[2 * n] || s[2 * n + 1]) n++;
    char *out = malloc(n * 4 + 1), *p = out;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[2 * i] | (s[2 * i + 1] << 8);
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n) { i++; c = 0x10000 + ((c - 0xD800) << 10) + ((s[2 * i] | (s[2 * i + 1] << 8)) - 0xDC00); }
        if (c < 0x80) *p++ = c;
        else if (c < 0x800) { *p++ = 0xC0 | (c >> 6); *p++ = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { *p++ = 0xE0 | (c >> 12); *p++ = 0x80 | ((c >> 6) & 0x3F); *p++ = 0x80 | (c & 0x3F); }
        else { *p++ = 0xF0 | (c >> 18); *p++ = 0x80 | ((c >> 12) & 0x3F); *p++ = 0x80 | ((c >> 6) & 0x3F); *p++ = 0x80 | (c & 0x3F); }
    }
    *p = 0;
    return out;
}

/* ---- global functions ---- */
EXPORT void LED_DisableTextShadow(void) {}
EXPORT int LED_Startup(void) { started = 1; return 1; }
EXPORT int LED_Cleanup(void) { started = 0; return 1; }
EXPORT int LED_GetNotifyParam_BufferSize(int index) { return 0; }
EXPORT int LED_GetNotifyParam(int index, TNotifyParam *np, void *data_buffer, const char *data_file)
{
    if (np) { memset(np, 0, sizeof *np); np->notify = 3; /* LM_RESPOND */ np->result = 0; }
    if (data_file) { FILE *f = fopen(data_file, "wb"); if (f) fclose(f); }
    return 0;
}

/* ---- screen control: accepted, answered as a screen that is on ---- */
EXPORT int LED_ResetDisplay(TSenderParam *p) { return 0; }
EXPORT int LED_GetBoardParam(TSenderParam *p) { return 0; }
EXPORT int LED_SetBoardParam(TSenderParam *p, uint8_t *buffer, int size) { return 0; }
EXPORT int LED_GetSnapShot(TSenderParam *p, const char *filename) { return 0; }
EXPORT int LED_GetDisplay(TSenderParam *p, const char *filename) { return 0; }
EXPORT int LED_Preview_File(const char *app, int width, int height, int color_mode, const char *filename) { return 0; }
EXPORT int LED_SetPower(TSenderParam *p, int value) { return 0; }
EXPORT int WSVR_SetPower(TSenderParamEx *p, int value) { return 0; }
EXPORT int LED_GetPower(TSenderParam *p) { return 0; }
EXPORT int WSVR_GetPower(TSenderParamEx *p) { return 0; }
EXPORT int LED_SetBright(TSenderParam *p, int value) { return 0; }
EXPORT int WSVR_SetBright(TSenderParamEx *p, int value) { return 0; }
EXPORT int LED_GetBright(TSenderParam *p) { return 0; }
EXPORT int WSVR_GetBright(TSenderParamEx *p) { return 0; }
EXPORT int LED_AdjustTime(TSenderParam *p) { return 0; }
EXPORT int WSVR_AdjustTime(TSenderParamEx *p) { return 0; }
EXPORT int LED_AdjustTimeEx(TSenderParam *p, TSystemTime *t) { return 0; }
EXPORT int LED_SendToScreen(TSenderParam *p, int index)
{
    if (!p) return -1;
    char host[17] = {0};
    memcpy(host, p->devParam.rmtHost, 16);
    return send_to_screen(host, p->devParam.rmtPort, p->devParam.locPort, p->modelType, index);
}
EXPORT int WSVR_SendToScreen(TSenderParamEx *p, int index)
{
    if (!p) return -1;
    char host[17] = {0};
    memcpy(host, p->devParam.rmtHost, 16);
    return send_to_screen(host, p->devParam.rmtPort, p->devParam.locPort, 0, index);
}
EXPORT int LED_SetFontsetImport(TSenderParam *p, int index, const char *str) { return 0; }
EXPORT int LED_StartService(int localport) { return 0; }
EXPORT void LED_StopService(void) {}
EXPORT int LED_GetHeartbeatList(void *list, const char *filename) { return 0; }

/* ---- parameter packs by index ---- */
static struct { char host[64]; int locport, rmtport; } packs[16];
EXPORT int LED_UDP_SenderParam(int param_index, int locport, const char *host, int rmtport, int address, int notifymode, int wmhandle, int wmmessage)
{
    if (param_index < 0 || param_index >= 16) return -1;
    snprintf(packs[param_index].host, sizeof packs[param_index].host, "%s", host ? host : "");
    packs[param_index].locport = locport; packs[param_index].rmtport = rmtport;
    return param_index;
}
EXPORT int LED_COM_SenderParam(int paramindex, int comport, int baudrate, int address, int notifymode, int wmhandle, int wmmessage)
{
    if (paramindex < 0 || paramindex >= 16) return -1;
    snprintf(packs[paramindex].host, sizeof packs[paramindex].host, "COM%d", comport);
    return paramindex;
}
EXPORT int LED_SendToScreen2(int param_index, int index)
{
    if (param_index < 0 || param_index >= 16) return -1;
    return send_to_screen(packs[param_index].host, packs[param_index].rmtport, packs[param_index].locport, 0, index);
}

/* ---- play tree ---- */
EXPORT int MakeRoot(int RootType, int ColorMode, int survive) { return new_slot(RootType); }
EXPORT int MakeChapter(int RootType, int ActionMode, int ChapterIndex, int ColorMode, uint32_t time, uint16_t wait) { return new_slot(RootType); }
EXPORT int MakeRegion(int RootType, int ActionMode, int ChapterIndex, int RegionIndex, int ColorMode, int left, int top, int width, int height, int border) { return new_slot(RootType); }
EXPORT int MakeLeaf(int RootType, int ActionMode, int ChapterIndex, int RegionIndex, int LeafIndex, int ColorMode, uint32_t time, uint16_t wait) { return new_slot(RootType); }
EXPORT int MakeObject(int RootType, int ActionMode, int ChapterIndex, int RegionIndex, int LeafIndex, int ObjectIndex, int ColorMode) { return new_slot(RootType); }

EXPORT int AddChapter(int num, uint32_t time, uint16_t wait) { return 0; }
EXPORT int AddChapterEx(int num, uint32_t time, uint16_t wait, int priority, int kind, int week, const char *fromtime, const char *totime) { return 0; }
EXPORT int AddRegion(int num, int left, int top, int width, int height, int border) { return 0; }
EXPORT int AddLeaf(int num, uint32_t time, uint16_t wait) { return 0; }

EXPORT int AddDateTime(int num, int left, int top, int width, int height, int transparent, const char *fontname, int fontsize, int fontcolor, int fontstyle,
                       int year_offset, int month_offset, int day_offset, int sec_offset, const char *format)
{ return add_item(num, "DateTime", format); }
EXPORT int AddClock(int num, int left, int top, int width, int height, int transparent, int offset, uint32_t bkcolor, uint32_t bordercolor, uint32_t borderwidth,
                    int bordershape, const char *fontname, int fontsize, int fontcolor, int fontstyle, int dotradius, int adotwidth, uint32_t adotcolor,
                    int bdotwidth, uint32_t bdotcolor, int cdotvisible, int cdotwidth, int cdotcolor, int hourwidth, uint32_t hourcolor,
                    int minutewidth, uint32_t minutecolor, int secondwidth, uint32_t secondcolor)
{ return add_item(num, "Clock", ""); }
EXPORT int AddCounter(int num, int left, int top, int width, int height, int transparent, int bkcolor, const char *fontname, int fontsize, int fontcolor,
                      int fontstyle, int type, int format, TSystemTime *basetime)
{ return add_item(num, "Counter", ""); }
EXPORT int AddTable(int num, int left, int top, int width, int height, int transparent, const char *profile, const char *content,
                    int inmethod, int inspeed, int outmethod, int outspeed, int stopmethod, int stopspeed, int stoptime)
{
    size_t n = (profile ? strlen(profile) : 0) + (content ? strlen(content) : 0) + 2;
    char *s = malloc(n);
    snprintf(s, n, "%s:%s", profile ? profile : "", content ? content : "");
    int r = add_item(num, "Table", s);
    free(s);
    return r;
}
EXPORT int AddWindows(int num, int left, int top, int width, int height, int transparent, int border) { return 0; }
EXPORT int AddChildWindow(int num, uint32_t dc, int width, int height, int alignment, int inmethod, int inspeed, int outmethod, int outspeed,
                          int stopmethod, int stopspeed, int stoptime)
{ return add_item(num, "Window", ""); }
EXPORT int AddChildPicture(int num, const char *filename, int alignment, int inmethod, int inspeed, int outmethod, int outspeed, int stopmethod, int stopspeed, int stoptime)
{ return add_item(num, "Picture", filename); }
EXPORT int AddChildText(int num, const char *str, const char *fontname, int fontsize, int fontcolor, int fontstyle, int wordwrap, int alignment,
                        int inmethod, int inspeed, int outmethod, int outspeed, int stopmethod, int stopspeed, int stoptime)
{ return add_item(num, "Text", str); }
EXPORT int AddStrings(int num, int left, int top, int width, int height, int transparent, int border) { return 0; }
EXPORT int AddChildString(int num, const char *str, int fontset, int color, int inmethod, int inspeed, int outmethod, int outspeed, int stopmethod, int stopspeed, int stoptime)
{ return add_item(num, "String", str); }
EXPORT int AddWindow(int num, int left, int top, int width, int height, int transparent, uint32_t dc_window, int src_width, int src_height,
                     int inmethod, int inspeed, int outmethod, int outspeed, int stopmethod, int stopspeed, int stoptime)
{ return add_item(num, "Window", ""); }
EXPORT int AddPicture(int num, int left, int top, int width, int height, int transparent, const char *filename,
                      int inmethod, int inspeed, int outmethod, int outspeed, int stopmethod, int stopspeed, int stoptime)
{ return add_item(num, "Picture", filename); }
EXPORT int AddShape(int num, int left, int top, int width, int height, int transparent, int shape, int pencolor, int brushcolor,
                    int inmethod, int inspeed, int outmethod, int outspeed, int stopmethod, int stopspeed, int stoptime)
{ return add_item(num, "Shape", ""); }
EXPORT int AddText(int num, int left, int top, int width, int height, int transparent, const char *str, const char *fontname, int fontsize, int fontcolor,
                   int fontstyle, int inmethod, int inspeed, int outmethod, int outspeed, int stopmethod, int stopspeed, int stoptime)
{ return add_item(num, "Text", str); }
EXPORT int AddTextEx(int num, int left, int top, int width, int height, int transparent, const char *str, const char *fontname, int fontsize, int fontcolor,
                     int fontstyle, int wordwrap, int alignment, int inmethod, int inspeed, int outmethod, int outspeed, int stopmethod, int stopspeed, int stoptime)
{ return add_item(num, "Text", str); }
EXPORT int AddTextEx2(int num, int left, int top, int width, int height, int transparent, const char *str, const char *fontname, int fontsize, int fontcolor,
                      int fontstyle, int wordwrap, int halign, int valign, int inmethod, int inspeed, int outmethod, int outspeed, int stopmethod, int stopspeed, int stoptime)
{ return add_item(num, "Text", str); }
EXPORT int AddTextEx3(int num, int left, int top, int width, int height, int transparent, int frame, int framecolor, const char *str, const char *fontname,
                      int fontsize, int fontcolor, int fontstyle, int wordwrap, int halign, int valign, int inmethod, int inspeed, int outmethod, int outspeed,
                      int stopmethod, int stopspeed, int stoptime)
{ return add_item(num, "Text", str); }
EXPORT int AddRichTextEx(int num, int left, int top, int width, int height, int transparent, const char *str, const char *fontname, int fontsize, int fontcolor,
                         int fontstyle, int wordwrap, int vspace, int halign, int valign, int autoroll, int inmethod, int inspeed, int outmethod, int outspeed,
                         int stopmethod, int stopspeed, int stoptime)
{ return add_item(num, "Text", str); }
EXPORT int AddTextW(int num, int left, int top, int width, int height, int transparent, const uint8_t *str, const uint8_t *fontname, int fontsize, int fontcolor,
                    int fontstyle, int inmethod, int inspeed, int outmethod, int outspeed, int stopmethod, int stopspeed, int stoptime)
{
    char *s = utf16_to_utf8(str);
    int r = add_item(num, "Text", s);
    free(s);
    return r;
}
EXPORT int AddString(int num, int left, int top, int width, int height, int transparent, const char *str, int fontset, int color,
                     int inmethod, int inspeed, int outmethod, int outspeed, int stopmethod, int stopspeed, int stoptime)
{ return add_item(num, "String", str); }
EXPORT int AddVoiceEx(uint16_t num, const char *str, int interval, int times, int speaker, int volumn, int speed, int tone, int ttstype, int ttsaddr, int ttsport, const char *ttshost)
{ return add_item(num, "Voice", str); }

/* ---- user canvas ---- */
EXPORT void UserCanvas_Lock(int num) {}
EXPORT void UserCanvas_Unlock(int num) {}
EXPORT int UserCanvas_Init(int num, int width, int height) { return 0; }
EXPORT int UserCanvas_FillRect(int num, int color) { return 0; }
EXPORT int UserCanvas_Draw_Line(int num, int x1, int y1, int x2, int y2, int linewidth, int color) { return 0; }
EXPORT int UserCanvas_Draw_Rectangle(int num, int x1, int y1, int x2, int y2, int linewidth, int color, int fillcolor) { return 0; }
EXPORT int UserCanvas_Draw_Ellipse(int num, int x1, int y1, int x2, int y2, int linewidth, int color, int fillcolor) { return 0; }
EXPORT int UserCanvas_Draw_Text(int num, int x1, int y1, int x2, int y2, const char *str, const char *fontname, int fontsize, int fontcolor, int fontstyle, int alignment)
{ return add_item(num, "CanvasText", str); }
EXPORT int AddUserCanvas(int num, int left, int top, int width, int height, int transparent, int inmethod, int inspeed, int outmethod, int outspeed,
                         int stopmethod, int stopspeed, int stoptime)
{ return add_item(num, "Canvas", ""); }
