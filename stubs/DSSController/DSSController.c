/*
 * Stand-in for DSSController, the native dashboard engine of OneTierClientApp (a whole engine, not
 * rebuilt here). It holds every export that the program declares, with plain behaviour that lets the
 * program run:
 *  - setters keep their values and getters give them back (paths, window state, size and place,
 *    the first-run and welcome flags, the manager's mode);
 *  - the show-at-startup choice is kept in $HOME/.callavia, read when the manager is created and
 *    written then and when it changes; a run is the first when that file does not exist yet;
 *  - a string looked up by ID is the ID itself, without the high flag bit ("S40512"): the engine's
 *    string table cannot be had;
 *  - each request is answered through the response callback of the controller it was made on,
 *    with its id and an empty JSON object as success;
 *  - activation and licence calls always refuse;
 *  - the update check answers "no update" unless DSSCONTROLLER_UPDATE_DIR names a folder of this
 *    machine holding update.txt (lines: version, build, installer file name, the file beside it);
 *  - the cached command list for auto recovery is kept only when DSSCONTROLLER_RECOVERY_FILE names
 *    a file of lines "id<TAB>name<TAB>modification time";
 *  - the panels shown are the IDs DSSCONTROLLER_PANELS lists ("0,5"); the colour palettes are the
 *    text DSSCONTROLLER_PALETTES gives, in the engine's "name#id#type#C_colours" items;
 *  - each dashboard window's controller keeps the binary given to it to load and gives it back as
 *    its dashboard's binary; DSSCONTROLLER_MAX_LENGTH sets the longest document it takes (256 MB);
 *  - each dashboard window's controller counts the dashboards loaded into it; while
 *    DSSCONTROLLER_CHANGED is set, its dashboard counts as changed until it is saved;
 *  - the dashboard's layouts and panels, for the export to PDF, are those DSSCONTROLLER_LAYOUTS
 *    names ("L1:P1,P2;L2:P3"); none without it;
 *  - when DSSCONTROLLER_LOG names a file, each export called appends one line to it: its name and
 *    its string arguments.
 * Strings marked LPWStr cross as UTF-16, the others as UTF-8; a bool without MarshalAs is a 4-byte int.
 */
#define _GNU_SOURCE
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define EXPORT __attribute__((visibility("default")))
#define PATH_LEN 4096
#define A(x) 1, (const void*)(x)
#define W(x) 2, (const void*)(x)
#define J(x) 3, (const void*)(x)
#define END 0

typedef uint16_t WCHAR;
typedef void (*response_fn)(const char* id, const char* response, unsigned char success, const char* callback, const char* reqId);
typedef int (*progress_fn)(double dltotal, double dlnow, double ultotal, double ulnow);

static int g_manager;

/*
 * One per dashboard window: the dashboards loaded into it, whether it was saved, the binary to load,
 * its response callback and the layout and panel that the export to PDF has gone to.
 */
struct controller { unsigned long long applied; int saved; char* binary; response_fn response; char layout[256], panel[256]; };
static int g_mode;
static int g_firstRun = 1, g_showWelcome = 1, g_hideWelcomeFirstTime;
static int g_windowState, g_windowWidth, g_windowHeight, g_windowLeft, g_windowRight;
static int g_waitingForSaving;
static WCHAR g_evrelorPath[PATH_LEN], g_pdfPath[PATH_LEN], g_imgPath[PATH_LEN];
static progress_fn g_progress;

static void to_utf8(const WCHAR* s, char* out, size_t size)
{
    size_t n = 0;
    for (; s && *s && n + 4 < size; s++)
    {
        unsigned c = *s;
        if (c < 0x80) out[n++] = (char)c;
        else if (c < 0x800) { out[n++] = (char)(0xC0 | (c >> 6)); out[n++] = (char)(0x80 | (c & 0x3F)); }
        else { out[n++] = (char)(0xE0 | (c >> 12)); out[n++] = (char)(0x80 | ((c >> 6) & 0x3F)); out[n++] = (char)(0x80 | (c & 0x3F)); }
    }
    out[n] = 0;
}

/* Length of the JSON object at the start of s, which carries no terminating NUL. */
static size_t json_length(const unsigned char* s)
{
    size_t i = 0;
    int depth = 0, quoted = 0;
    for (; s; i++)
    {
        unsigned char c = s[i];
        if (quoted) { if (c == '\\') i++; else if (c == '"') quoted = 0; }
        else if (c == '"') quoted = 1;
        else if (c == '{' || c == '[') depth++;
        else if ((c == '}' || c == ']') && --depth == 0) return i + 1;
    }
    return 0;
}

static void log_call(const char* name, ...)
{
    const char* path = getenv("DSSCONTROLLER_LOG");
    if (!path || !*path) return;
    FILE* log = fopen(path, "a");
    if (!log) return;
    fputs(name, log);
    va_list args;
    va_start(args, name);
    for (int kind; (kind = va_arg(args, int)) != END;)
    {
        const void* value = va_arg(args, const void*);
        static char text[1 << 16];
        if (kind == 1) snprintf(text, sizeof text, "%s", value ? (const char*)value : "");
        else if (kind == 2) to_utf8((const WCHAR*)value, text, sizeof text);
        else snprintf(text, sizeof text, "%.*s", (int)json_length((const unsigned char*)value), (const char*)value);
        for (char* c = text; *c; c++) if (*c == '\n' || *c == '\r') *c = ' ';
        fprintf(log, " %s", text);
    }
    va_end(args);
    fputc('\n', log);
    fclose(log);
}

static void wcopy(WCHAR* out, const WCHAR* s, int len)
{
    int n = 0;
    for (; s && s[n] && n + 1 < len; n++) out[n] = s[n];
    if (len > 0) out[n] = 0;
}

static void put_w(WCHAR* out, int len, const WCHAR* s)
{
    if (out) wcopy(out, s, len);
}

static void put_a_w(WCHAR* out, int len, const char* s)
{
    int n = 0;
    for (; s && s[n] && n + 1 < len; n++) out[n] = (unsigned char)s[n];
    if (out && len > 0) out[n] = 0;
}

static void respond(struct controller* c, const char* id, const char* reqId, const char* callback)
{
    if (c && c->response) c->response(id, "{}", 1, callback, reqId);
}

static void preferences_path(char* out, size_t size)
{
    snprintf(out, size, "%s/.callavia", getenv("HOME") ? getenv("HOME") : ".");
}

static void preferences_write(void)
{
    char path[PATH_LEN];
    preferences_path(path, sizeof path);
    FILE* file = fopen(path, "w");
    if (file) { fprintf(file, "%d\n", g_showWelcome); fclose(file); }
}

/* With index < 0 gives the number of items; else copies field (0 id, 1 name, 2 time) of that item. */
static unsigned long long recovery_item(long long index, int field, WCHAR* out, int len)
{
    const char* path = getenv("DSSCONTROLLER_RECOVERY_FILE");
    FILE* file = path && *path ? fopen(path, "r") : NULL;
    char line[PATH_LEN];
    unsigned long long count = 0;
    if (out) put_a_w(out, len, "");
    while (file && fgets(line, sizeof line, file))
    {
        line[strcspn(line, "\r\n")] = 0;
        if (!*line) continue;
        if ((long long)count++ == index && out)
        {
            char* value = line;
            for (int f = 0; f < field && value; f++) { value = strchr(value, '\t'); if (value) value++; }
            if (value) { value[strcspn(value, "\t")] = 0; put_a_w(out, len, value); }
        }
    }
    if (file) fclose(file);
    return count;
}

static void recovery_clear(void)
{
    const char* path = getenv("DSSCONTROLLER_RECOVERY_FILE");
    FILE* file = path && *path ? fopen(path, "w") : NULL;
    if (file) fclose(file);
}

static int check_update(WCHAR* version, WCHAR* build, WCHAR* url, WCHAR* fileName, int len)
{
    const char* dir = getenv("DSSCONTROLLER_UPDATE_DIR");
    char path[2 * PATH_LEN], lines[3][PATH_LEN];
    if (!dir || !*dir) return 0;
    snprintf(path, sizeof path, "%s/update.txt", dir);
    FILE* file = fopen(path, "r");
    if (!file) return 0;
    int n = 0;
    for (; n < 3 && fgets(lines[n], PATH_LEN, file); n++) lines[n][strcspn(lines[n], "\r\n")] = 0;
    fclose(file);
    if (n < 3) return -1;
    snprintf(path, sizeof path, "%s/%s", dir, lines[2]);
    put_a_w(version, len, lines[0]);
    put_a_w(build, len, lines[1]);
    put_a_w(url, len, path);
    put_a_w(fileName, len, lines[2]);
    return 1;
}

static int download_file(const WCHAR* url, const WCHAR* localPath, int reportProgress)
{
    char from[PATH_LEN], to[PATH_LEN], buffer[1 << 16];
    to_utf8(url, from, sizeof from);
    to_utf8(localPath, to, sizeof to);
    FILE* in = fopen(from, "rb");
    if (!in) return -1;
    FILE* out = fopen(to, "wb");
    if (!out) { fclose(in); return -1; }
    fseek(in, 0, SEEK_END);
    double total = (double)ftell(in), now = 0;
    fseek(in, 0, SEEK_SET);
    for (size_t n; (n = fread(buffer, 1, sizeof buffer, in)) > 0;)
    {
        fwrite(buffer, 1, n, out);
        now += (double)n;
        if (reportProgress && g_progress) g_progress(total, now, 0, 0);
    }
    fclose(in);
    fclose(out);
    struct stat mode;
    if (stat(from, &mode) == 0) chmod(to, mode.st_mode & 0777); /* an installer stays executable */
    return 0;
}

EXPORT void* createControllerManager(const char* istrConstructorParams, int iDefaultLocaleForLanguage, int iDefaultLocaleForFormat, int iMode)
{
    char path[PATH_LEN];
    log_call("createControllerManager", A(istrConstructorParams), END);
    preferences_path(path, sizeof path);
    FILE* file = fopen(path, "r");
    g_firstRun = !file;
    g_showWelcome = 1;
    if (file) { if (fscanf(file, "%d", &g_showWelcome) != 1) g_showWelcome = 1; fclose(file); }
    preferences_write();
    g_mode = iMode; return &g_manager;
}

EXPORT void getLocaledString(void* ipControllerManager, unsigned int iID, WCHAR* oString, int len)
{
    char id[16];
    log_call("getLocaledString", END);
    snprintf(id, sizeof id, "S%u", iID & ~0x40000000u);
    put_a_w(oString, len, id);
}

EXPORT int getLastUpdateTime(void* ipControllerManager, WCHAR* oLastUpdate, int len)
{
    log_call("getLastUpdateTime", END);
    oLastUpdate[0] = 0; return 0;
}

EXPORT int IsUserPreferencesLoaded(void* ipControllerManager)
{
    log_call("IsUserPreferencesLoaded", END);
    return 0;
}

EXPORT int IsFirstRun(void* ipControllerManager)
{
    log_call("IsFirstRun", END);
    return g_firstRun;
}

EXPORT void SetFirstRun(void* ipControllerManager, int ibFirstRun)
{
    log_call("SetFirstRun", END);
    g_firstRun = ibFirstRun;
}

EXPORT void SetShowWelcome(void* ipControllerManager, int ibShowWelcome)
{
    log_call("SetShowWelcome", END);
    g_showWelcome = ibShowWelcome;
    preferences_write();
}

EXPORT int ShowWelcome(void* ipControllerManager)
{
    log_call("ShowWelcome", END);
    return g_showWelcome;
}

EXPORT void SetHideWelcomeFirstTime(void* ipControllerManager, int ibFirstTime)
{
    log_call("SetHideWelcomeFirstTime", END);
    g_hideWelcomeFirstTime = ibFirstTime;
}

EXPORT int IsHideWelcomeFirstTime(void* ipControllerManager)
{
    log_call("IsHideWelcomeFirstTime", END);
    return g_hideWelcomeFirstTime;
}

EXPORT void SetEVRELORPath(void* ipControllerManager, const WCHAR* iPath)
{
    log_call("SetEVRELORPath", W(iPath), END);
    wcopy(g_evrelorPath, iPath, PATH_LEN);
}

EXPORT void GetEVRELORPath(void* ipControllerManager, WCHAR* oPath, int iLen)
{
    log_call("GetEVRELORPath", END);
    put_w(oPath, iLen, g_evrelorPath);
}

EXPORT void SetPDFPath(void* ipControllerManager, const WCHAR* iPath)
{
    log_call("SetPDFPath", W(iPath), END);
    wcopy(g_pdfPath, iPath, PATH_LEN);
}

EXPORT void GetPDFPath(void* ipControllerManager, WCHAR* oPath, int iLen)
{
    log_call("GetPDFPath", END);
    put_w(oPath, iLen, g_pdfPath);
}

EXPORT void SetIMGPath(void* ipControllerManager, const WCHAR* iPath)
{
    log_call("SetIMGPath", W(iPath), END);
    wcopy(g_imgPath, iPath, PATH_LEN);
}

EXPORT void GetIMGPath(void* ipControllerManager, WCHAR* oPath, int iLen)
{
    log_call("GetIMGPath", END);
    put_w(oPath, iLen, g_imgPath);
}

EXPORT void SetWindowState(void* ipControllerManager, int iWindowState)
{
    log_call("SetWindowState", END);
    g_windowState = iWindowState;
}

EXPORT int GetWindowState(void* ipControllerManager)
{
    log_call("GetWindowState", END);
    return g_windowState;
}

EXPORT void SetWindowSize(void* ipControllerManager, int iWidth, int iHeight)
{
    log_call("SetWindowSize", END);
    g_windowWidth = iWidth; g_windowHeight = iHeight;
}

EXPORT int GetWindowWidth(void* ipControllerManager)
{
    log_call("GetWindowWidth", END);
    return g_windowWidth;
}

EXPORT int GetWindowHeight(void* ipControllerManager)
{
    log_call("GetWindowHeight", END);
    return g_windowHeight;
}

EXPORT void SetWindowLocation(void* ipControllerManager, int iLeft, int iRight)
{
    log_call("SetWindowLocation", END);
    g_windowLeft = iLeft; g_windowRight = iRight;
}

EXPORT int GetWindowLeft(void* ipControllerManager)
{
    log_call("GetWindowLeft", END);
    return g_windowLeft;
}

EXPORT int GetWindowRight(void* ipControllerManager)
{
    log_call("GetWindowRight", END);
    return g_windowRight;
}

EXPORT int GetLocaleLanguage(void* ipControllerManager)
{
    log_call("GetLocaleLanguage", END);
    return 1033;
}

EXPORT void destroyControllerManager(void* ipControllerManager)
{
    log_call("destroyControllerManager", END);
    
}

EXPORT unsigned long long GetCachedXMLCmdListCount(void* ipControllerManager)
{
    log_call("GetCachedXMLCmdListCount", END);
    return recovery_item(-1, 0, 0, 0);
}

EXPORT void GetCachedXMLCmdListItemID(void* ipControllerMgr, unsigned long long iIndex, WCHAR* opID, int ilen)
{
    log_call("GetCachedXMLCmdListItemID", END);
    recovery_item((long long)iIndex, 0, opID, ilen);
}

EXPORT void GetCachedXMLCmdListItemName(void* ipControllerMgr, unsigned long long iIndex, WCHAR* opName, int ilen)
{
    log_call("GetCachedXMLCmdListItemName", END);
    recovery_item((long long)iIndex, 1, opName, ilen);
}

EXPORT void GetCachedXMLCmdListItemModificationTime(void* ipControllerMgr, unsigned long long iIndex, WCHAR* opTime, int ilen)
{
    log_call("GetCachedXMLCmdListItemModificationTime", END);
    recovery_item((long long)iIndex, 2, opTime, ilen);
}

EXPORT void ClearXMLCmdList(void* ipControllerMgr)
{
    log_call("ClearXMLCmdList", END);
    recovery_clear();
}

EXPORT int GetControllerManagerMode(void)
{
    log_call("GetControllerManagerMode", END);
    return g_mode;
}

EXPORT int GetAEVersionTarget(void)
{
    log_call("GetAEVersionTarget", END);
    return 0;
}

EXPORT int getLocalCoverPage(const WCHAR* iPath, WCHAR* oCoverPage)
{
    log_call("getLocalCoverPage", W(iPath), END);
    oCoverPage[0] = 0; return 0;
}

EXPORT int updateLocalCoverPage(const WCHAR* iPath, const WCHAR* iCoverPageURL, WCHAR* oResult)
{
    log_call("updateLocalCoverPage", W(iPath), W(iCoverPageURL), END);
    oResult[0] = 0; return 0;
}

EXPORT int checkUpdate(void* ipController, WCHAR* oVersion, WCHAR* oBuild, WCHAR* oURL, WCHAR* oFileName, int len)
{
    log_call("checkUpdate", END);
    return check_update(oVersion, oBuild, oURL, oFileName, len);
}

EXPORT int downloadFile(void* ipController, const WCHAR* iURL, const WCHAR* iFileName, const WCHAR* iLocalPath, int ibReportProgress)
{
    log_call("downloadFile", W(iURL), W(iFileName), W(iLocalPath), END);
    return download_file(iURL, iLocalPath, ibReportProgress);
}

EXPORT void setDownloadProcessCallback(void* returnDownloadProcessStatus)
{
    log_call("setDownloadProcessCallback", END);
    g_progress = (progress_fn)returnDownloadProcessStatus;
}

EXPORT void* createController(const char* istrConstructorParams, int iDefaultLocaleForLanguage, int iDefaultLocaleForFormat, void* controllerMgr, const char* iGUID)
{
    log_call("createController", A(istrConstructorParams), A(iGUID), END);
    return calloc(1, sizeof(struct controller));
}

EXPORT void setCallback(void* controller, void* returnResponseCallback)
{
    log_call("setCallback", END);
    if (controller) ((struct controller*)controller)->response = (response_fn)returnResponseCallback;
}

EXPORT void setFindProxyForUrlCallback(void* controller, void* returnFindProxyForUrlCallback)
{
    log_call("setFindProxyForUrlCallback", END);
    
}

EXPORT void setGetSystemEncodingCallback(void* controller, void* getSystemEncodingCallback)
{
    log_call("setGetSystemEncodingCallback", END);
    
}

EXPORT void setReturnStringCallback(void* controller, void* returnReturnStringCallback)
{
    log_call("setReturnStringCallback", END);
    
}

EXPORT void setGetAutoDetectProxyUrlCallback(void* controller, void* returnGetAutoDetectProxyUrlCallback)
{
    log_call("setGetAutoDetectProxyUrlCallback", END);
    
}

EXPORT void setLoadSystemFormatInfoCallback(void* controller, void* loadSystemFormatInfoCallback)
{
    log_call("setLoadSystemFormatInfoCallback", END);
    
}

EXPORT void setControllerRestApiCallback(void* controller, void* controllerRestApiCallback)
{
    log_call("setControllerRestApiCallback", END);
    
}

EXPORT void destroyController(void* ipController)
{
    struct controller* c = ipController;
    log_call("destroyController", END);
    if (c) free(c->binary);
    free(c);
}

EXPORT void processRequest(void* controller, const char* id, const char* reqId, const char* jsonRequest, const char* callback)
{
    log_call("processRequest", A(id), A(reqId), A(jsonRequest), A(callback), END);
    respond(controller, id, reqId, callback);
}

EXPORT void processServerRequest(void* controller, const char* id, const char* reqId, const char* jsonRequest, const char* callback)
{
    log_call("processServerRequest", A(id), A(reqId), A(jsonRequest), A(callback), END);
    respond(controller, id, reqId, callback);
}

EXPORT void processRequestWithBytes(void* controller, const char* id, const char* reqId, const unsigned char* jsonRequest, const char* callback, int isAsync)
{
    log_call("processRequestWithBytes", A(id), A(reqId), J(jsonRequest), A(callback), END);
    if (controller && memmem(jsonRequest, json_length(jsonRequest), "\"loadFromEVRELOR\"", 17)) ((struct controller*)controller)->applied++;
    if (controller && memmem(jsonRequest, json_length(jsonRequest), "\"saveToEVRELOR\"", 15)) ((struct controller*)controller)->saved = 1;
    respond(controller, id, reqId, callback);
}

EXPORT void processSimpleRequest(void* controller, const char* id, const char* callback, const char* iAction)
{
    log_call("processSimpleRequest", A(id), A(callback), A(iAction), END);
    respond(controller, id, id, callback);
}

EXPORT int getLocaleMessage(void* controller, WCHAR* oString, int len)
{
    log_call("getLocaleMessage", END);
    oString[0] = 0; return 0;
}

EXPORT void getLocaleMessageBundle(int iLLocale, int iFLocale, WCHAR* oString, int len)
{
    log_call("getLocaleMessageBundle", END);
    put_w(oString, len, 0);
}

EXPORT int getCustomLocaleMessage(void* controller, WCHAR* oString, int len, const char* lCustomFileNames)
{
    log_call("getCustomLocaleMessage", A(lCustomFileNames), END);
    oString[0] = 0; return 0;
}

EXPORT int checkActivation(void* controller, const char* jsonInfo)
{
    log_call("checkActivation", A(jsonInfo), END);
    return -1;
}

EXPORT int IsPanelVisible(void* controller, int iID)
{
    const char* shown = getenv("DSSCONTROLLER_PANELS");
    char id[16];
    log_call("IsPanelVisible", END);
    snprintf(id, sizeof id, ",%d,", iID);
    if (!shown) return 0;
    char list[1024];
    snprintf(list, sizeof list, ",%s,", shown);
    return strstr(list, id) != NULL;
}

EXPORT void ExportScreenshotToPDF(void* ipController, unsigned char* iImageBuffer, const char* iOutputPath, const char* id, const char* reqId, const char* callback)
{
    log_call("ExportScreenshotToPDF", A(iOutputPath), A(id), A(reqId), A(callback), END);
    
}

EXPORT int DocumentChanged(void* controller)
{
    log_call("DocumentChanged", END);
    return getenv("DSSCONTROLLER_CHANGED") && controller && !((struct controller*)controller)->saved;
}

EXPORT void WriteToLog(const char* lTag, const char* lContent)
{
    log_call("WriteToLog", A(lTag), A(lContent), END);
    
}

EXPORT unsigned long long GetStringByType(void* controller, int iType, WCHAR* oString, int len)
{
    const char* palettes = iType == 6 ? getenv("DSSCONTROLLER_PALETTES") : NULL;
    log_call("GetStringByType", END);
    put_a_w(oString, len, palettes);
    return palettes ? strlen(palettes) : 0;
}

EXPORT void LoadToStringCache(void* controller, int iType)
{
    log_call("LoadToStringCache", END);
    
}

EXPORT int getDashboardThemeEnum(void* controller)
{
    log_call("getDashboardThemeEnum", END);
    return 0;
}

EXPORT void LoadProxyUserNameStringCache(void* controller, const char* iHost, int iPort)
{
    log_call("LoadProxyUserNameStringCache", A(iHost), END);
    
}

EXPORT void LoadProxyPwdStringCache(void* controller, const char* iHost, int iPort)
{
    log_call("LoadProxyPwdStringCache", A(iHost), END);
    
}

EXPORT void GetPreferredPaletteID(void* controller, WCHAR* oPreferredPaletteID, int iLen)
{
    log_call("GetPreferredPaletteID", END);
    put_w(oPreferredPaletteID, iLen, 0);
}

EXPORT int TestInternetConnection(void* controller)
{
    log_call("TestInternetConnection", END);
    return 0;
}

EXPORT int TestActivationServerConnection(void* controller)
{
    log_call("TestActivationServerConnection", END);
    return 0;
}

EXPORT void AddProxyCredential(void* controller, const char* iHost, const char* iLogin, const char* iPwd)
{
    log_call("AddProxyCredential", A(iHost), A(iLogin), A(iPwd), END);
    
}

EXPORT int checkActivationForCloud(void* controller, const char* jsonInfo)
{
    log_call("checkActivationForCloud", A(jsonInfo), END);
    return -1;
}

EXPORT void getAppShutDownDate(void* controller, WCHAR* oPath, int iLen)
{
    log_call("getAppShutDownDate", END);
    put_w(oPath, iLen, 0);
}

EXPORT int getCurrentDataSourceType(void* controller)
{
    log_call("getCurrentDataSourceType", END);
    return 0;
}

EXPORT int IsWin32(void* controller)
{
    log_call("IsWin32", END);
    return 0;
}

EXPORT void SetProxyStr(void* controller, const char* iProxy)
{
    log_call("SetProxyStr", A(iProxy), END);
    
}

EXPORT void ResetProxyCache(void* controller)
{
    log_call("ResetProxyCache", END);
    
}

EXPORT void SetWaitingForSaving(void* controller, int iWaitingForRelease)
{
    log_call("SetWaitingForSaving", END);
    g_waitingForSaving = iWaitingForRelease;
}

EXPORT int GetWaitingForSaving(void* controller)
{
    log_call("GetWaitingForSaving", END);
    return g_waitingForSaving;
}

EXPORT void setSystemFormatInfo(const unsigned char* controller, const unsigned char* numFormat, const unsigned char* datetimeFormat)
{
    log_call("setSystemFormatInfo", END);
    
}

EXPORT int ReadyToShutdown(void* controller)
{
    log_call("ReadyToShutdown", END);
    return 1;
}

EXPORT int HasCachedXMLCmdList(void* controller, char* oModifiedTime, int iLen)
{
    log_call("HasCachedXMLCmdList", END);
    if (iLen > 0) oModifiedTime[0] = 0;
    return recovery_item(-1, 0, 0, 0) > 0;
}

EXPORT int ImportVisualization(void* controller, const WCHAR* iPath, int iOverwrite)
{
    log_call("ImportVisualization", W(iPath), END);
    return 0;
}

EXPORT void SetAutoRecoveryMode(void* controller, int ibEnable)
{
    log_call("SetAutoRecoveryMode", END);
    
}

EXPORT void GetAppDataPath(void* controller, WCHAR* oPath, int iLen)
{
    log_call("GetAppDataPath", END);
    put_a_w(oPath, iLen, getenv("HOME"));
}

EXPORT void SetIsImportingDashboard(void* controller, int ibImportingDashboard)
{
    log_call("SetIsImportingDashboard", END);
    
}

EXPORT unsigned long long GetAppliedXMLCmdListCount(void* controller)
{
    log_call("GetAppliedXMLCmdListCount", END);
    return controller ? ((struct controller*)controller)->applied : 0;
}

EXPORT void InitProxyInUserRuntime(void* controller)
{
    log_call("InitProxyInUserRuntime", END);
    
}

EXPORT void getPresentationMode(unsigned char* imode, void* controller)
{
    log_call("getPresentationMode", END);
    *imode = 0;
}

EXPORT void SetBinaryToBeLoaded(void* controller, const char* iBinaryStr)
{
    struct controller* c = controller;
    log_call("SetBinaryToBeLoaded", A(iBinaryStr), END);
    if (!c) return;
    free(c->binary);
    c->binary = strdup(iBinaryStr ? iBinaryStr : "");
}

EXPORT void* GetDashboardBinary(void* controller, const WCHAR* iDashboardName, int iExportCredential)
{
    struct controller* c = controller;
    log_call("GetDashboardBinary", W(iDashboardName), END);
    return c && c->binary ? c->binary : "";
}

EXPORT void ReleaseDashboardBinary(void* controller)
{
    log_call("ReleaseDashboardBinary", END);
    
}

EXPORT void GetFeatureFlags(void* controller, WCHAR* oFeatureFlagsBuffer)
{
    log_call("GetFeatureFlags", END);
    oFeatureFlagsBuffer[0] = 0;
}

EXPORT void generateDocumentJSON(void* controller, WCHAR* orDocJSON)
{
    log_call("generateDocumentJSON", END);
    orDocJSON[0] = 0;
}

EXPORT int getDocumentJsonLength(void* controller, int iIncrementalFetch, const WCHAR* iNodeKey, int iIncludesFilter)
{
    log_call("getDocumentJsonLength", W(iNodeKey), END);
    return 0;
}

/*
 * The dashboard's layouts and their panels come from DSSCONTROLLER_LAYOUTS, "L1:P1,P2;L2:P3";
 * copies the layout keys (layout NULL) or the panel keys of that layout, comma-separated.
 */
static void layout_keys(const char* layout, char* out, size_t size)
{
    const char* spec = getenv("DSSCONTROLLER_LAYOUTS");
    out[0] = 0;
    for (const char* entry = spec; entry && *entry;)
    {
        const char* colon = strchr(entry, ':');
        const char* end = strchr(entry, ';');
        if (!end) end = entry + strlen(entry);
        if (!colon || colon > end) colon = end;
        if (!layout && strlen(out) + (colon - entry) + 2 < size)
            snprintf(out + strlen(out), size - strlen(out), "%s%.*s", *out ? "," : "", (int)(colon - entry), entry);
        else if (layout && strlen(layout) == (size_t)(colon - entry) && !strncmp(layout, entry, colon - entry) && colon < end)
            snprintf(out, size, "%.*s", (int)(end - colon - 1), colon + 1);
        entry = *end ? end + 1 : end;
    }
}

/* The current layout of the controller: the one gone to last, else the first. */
static const char* current_layout(struct controller* c)
{
    static char first[4096];
    if (*c->layout) return c->layout;
    layout_keys(NULL, first, sizeof first);
    first[strcspn(first, ",")] = 0;
    return first;
}

EXPORT void getPDFLayoutKeys(void* controller, WCHAR* orKeys)
{
    char keys[4096];
    log_call("getPDFLayoutKeys", END);
    layout_keys(NULL, keys, sizeof keys);
    put_a_w(orKeys, sizeof keys, keys);
}

EXPORT void getPDFVizPanelKeysForCurrentLayout(void* controller, WCHAR* orKeys)
{
    char keys[4096];
    log_call("getPDFVizPanelKeysForCurrentLayout", END);
    layout_keys(current_layout(controller), keys, sizeof keys);
    put_a_w(orKeys, sizeof keys, keys);
}

EXPORT void goToPDFLayout(void* controller, const WCHAR* iLayoutKey)
{
    struct controller* c = controller;
    log_call("goToPDFLayout", W(iLayoutKey), END);
    to_utf8(iLayoutKey, c->layout, sizeof c->layout);
    c->panel[0] = 0;
}

EXPORT void goToPDFVizPanel(void* controller, const WCHAR* iPanelKey)
{
    struct controller* c = controller;
    log_call("goToPDFVizPanel", W(iPanelKey), END);
    to_utf8(iPanelKey, c->panel, sizeof c->panel);
}

EXPORT void getPDFCurrentLayoutKey(void* controller, WCHAR* orKey)
{
    log_call("getPDFCurrentLayoutKey", END);
    put_a_w(orKey, 100, current_layout(controller));
}

EXPORT void getPDFCurrentVizPanelKey(void* controller, WCHAR* orKey)
{
    struct controller* c = controller;
    char keys[4096];
    log_call("getPDFCurrentVizPanelKey", END);
    layout_keys(current_layout(c), keys, sizeof keys);
    keys[strcspn(keys, ",")] = 0;
    put_a_w(orKey, 100, *c->panel ? c->panel : keys);
}

EXPORT void resetDocStatusToUnModified(void* controller)
{
    log_call("resetDocStatusToUnModified", END);
    
}

EXPORT void SetMainFormTitle(void* controller, const WCHAR* ipTitle, const WCHAR* ipBackupTitle)
{
    log_call("SetMainFormTitle", W(ipTitle), W(ipBackupTitle), END);
    
}

EXPORT int convertLiveRequest(void* controller, const WCHAR* oRequest, WCHAR* oResponse, unsigned char* obSuppressData, WCHAR* oTargetDossierID)
{
    log_call("convertLiveRequest", W(oRequest), END);
    oTargetDossierID[0] = 0; oResponse[0] = 0; return 0;
}

EXPORT void getIntegrationLog(void* controller, void* oLog)
{
    log_call("getIntegrationLog", END);
    
}

EXPORT void toggleLogForIntegration(void* controller, int iFlag)
{
    log_call("toggleLogForIntegration", END);
    
}

EXPORT void WriteJsonToLog(const char* iTag, const char* iContent)
{
    log_call("WriteJsonToLog", A(iTag), A(iContent), END);
    
}

EXPORT int getProjectAEVersion(void* controller)
{
    log_call("getProjectAEVersion", END);
    return 0;
}

EXPORT int IsTooLong(int iSize)
{
    const char* max = getenv("DSSCONTROLLER_MAX_LENGTH");
    log_call("IsTooLong", END);
    return iSize > (max ? atoi(max) : (256 << 20));
}

EXPORT void* createOAuth(void* returnOAuthResponseCallback)
{
    log_call("createOAuth", END);
    return 0;
}

EXPORT int getOAuthPortNumber(void* OAuthPtr)
{
    log_call("getOAuthPortNumber", END);
    return 0;
}

EXPORT void destroyOAuth(void* OAuth)
{
    log_call("destroyOAuth", END);
    
}

EXPORT int ReadyToShutdownOAuth(void* OAuthPtr)
{
    log_call("ReadyToShutdownOAuth", END);
    return 1;
}

EXPORT void SetErrorMessage(void* ipController, const WCHAR* iErrorMessage)
{
    log_call("SetErrorMessage", W(iErrorMessage), END);
    
}
