// Stand-in for eraapi.dll, the older ERA version's native client library. It is not the real
// library: it exports only what errors, versions and thread of EraApiWrapper call. Strings go to
// the caller as NUL-terminated UTF-16; each failed call records its text as the calling thread's
// last error until era_ThreadDataCleanup frees it.
#include <cstdint>
#include <algorithm>
#include <cstring>
#include <map>
#include <string>

namespace
{
    const uint32_t ERAERROR_SUCCESS = 0;
    const uint32_t ERAERROR_BASE = 2000;
    const uint32_t ERAERROR_UNKNOWN_ERROR_CODE = ERAERROR_BASE + 1;
    const uint32_t ERAERROR_BUFFER_TOO_SMALL = ERAERROR_BASE + 2;

    const uint32_t API_MAJOR = 1;
    const uint32_t API_MINOR = 0;
    const uint32_t API_BUILD = 1;

    // Characters a caller's last-error buffer holds, the NUL included
    const size_t LAST_ERROR_CHARACTERS = 128;

    const std::map<uint32_t, std::u16string> MESSAGES = {
        {ERAERROR_SUCCESS, u"The operation completed successfully"},
        {ERAERROR_UNKNOWN_ERROR_CODE, u"Unknown error code"},
        {ERAERROR_BUFFER_TOO_SMALL, u"The buffer is too small for the message"}};

    thread_local std::u16string* lastError = nullptr;

    uint32_t fail(uint32_t code, const std::string& detail)
    {
        std::u16string text = MESSAGES.at(code) + u": ";
        text.append(detail.begin(), detail.end());
        if (lastError == nullptr)
        {
            lastError = new std::u16string();
        }
        *lastError = text;
        return code;
    }

    // Copies text and its NUL into a buffer of the given size in bytes
    void copyText(const std::u16string& text, uint8_t* buffer, size_t bufferBytes)
    {
        size_t characters = std::min(text.size(), bufferBytes / sizeof(char16_t) - 1);
        std::memcpy(buffer, text.data(), characters * sizeof(char16_t));
        std::memset(buffer + characters * sizeof(char16_t), 0, sizeof(char16_t));
    }
}

extern "C"
{
    uint32_t era_GetErrorMessage(uint32_t errorCode, uint8_t* errorMessage, uint32_t* bufferSize)
    {
        auto message = MESSAGES.find(errorCode);
        if (message == MESSAGES.end())
        {
            return fail(ERAERROR_UNKNOWN_ERROR_CODE, std::to_string(errorCode));
        }
        uint32_t needed = (message->second.size() + 1) * sizeof(char16_t);
        if (*bufferSize < needed)
        {
            *bufferSize = needed;
            return fail(ERAERROR_BUFFER_TOO_SMALL, std::to_string(needed) + " bytes needed");
        }
        copyText(message->second, errorMessage, *bufferSize);
        *bufferSize = needed;
        return ERAERROR_SUCCESS;
    }

    void era_GetCurrentThreadLastErrorMessage(uint8_t* message)
    {
        copyText(lastError == nullptr ? u"" : *lastError, message, LAST_ERROR_CHARACTERS * sizeof(char16_t));
    }

    uint32_t era_GetApiVersion(uint32_t* major, uint32_t* minor, uint32_t* build)
    {
        *major = API_MAJOR;
        *minor = API_MINOR;
        *build = API_BUILD;
        return ERAERROR_SUCCESS;
    }

    void era_ThreadDataCleanup()
    {
        delete lastError;
        lastError = nullptr;
    }
}
