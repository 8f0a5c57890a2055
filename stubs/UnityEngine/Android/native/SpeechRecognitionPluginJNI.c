/* Stand-in for the speech recognition plug-in's native library: keeps the callbacks C# registers for the Java stand-in to call. */
typedef void (*OnError)(int code, const char *message);
typedef void (*OnResult)(const char **values, int count);

static OnError onError;
static OnResult onResult;
static OnResult onPartialResult;

void _Recognizer_RegisterErrorCallback(OnError callback)
{
    onError = callback;
}

void _Recognizer_RegisterResultCallback(OnResult callback)
{
    onResult = callback;
}

void _Recognizer_RegisterPartialResultCallback(OnResult callback)
{
    onPartialResult = callback;
}

void _Recognizer_CallError(int code, const char *message)
{
    if (onError)
        onError(code, message);
}

void _Recognizer_CallResult(const char **values, int count)
{
    if (onResult)
        onResult(values, count);
}

void _Recognizer_CallPartialResult(const char **values, int count)
{
    if (onPartialResult)
        onPartialResult(values, count);
}
