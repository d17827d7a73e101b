// Stand-in for the ERA ServerApi native library and the ERA server behind it. It is not the real
// library: it answers the JSON requests that EraApiWrapper sends, from a JSON state file named by
// the environment variable ERA_SERVER_STATE:
//   {"host": "localhost", "port": 2223,
//    "users": [{"username": "...", "password": "..."}],
//    "computers": [{"uuid": "...", "name": "...", "lastConnected": "YYYY-MM-DD HH:MM:SS", "activated": true}]}
// The state is read again at each new connection and written back after each change.
// A request "XRequest" is answered with {"XResponse": {...}}, a refusal with {"XException": {"message": "..."}}.
#include <nlohmann/json.hpp>

#include <algorithm>
#include <cctype>
#include <cstdio>
#include <cstdlib>
#include <cstring>
#include <fstream>
#include <mutex>
#include <string>

using json = nlohmann::json;

namespace
{
    const int ERA_SUCCESS = 0;
    const int ERA_INIT_FAILED = 1;
    const int ERA_NOT_INITIALIZED = 2;

    // Report symbols of the one table, client: symbol_id is the index here plus one
    const int DATA_TYPE_STRING = 1;
    const int DATA_TYPE_UUID = 2;
    const int DATA_TYPE_TIME = 3;
    const struct
    {
        const char* literal;
        const char* field;
        int dataType;
    } SYMBOLS[] = {
        {"client.id", "uuid", DATA_TYPE_UUID},
        {"client.client_name", "name", DATA_TYPE_STRING},
        {"client.last_connected", "lastConnected", DATA_TYPE_TIME}};
    const int SYMBOL_COUNT = 3;
    const int OPERATOR_EQUAL = 1;
    const int OPERATOR_GREATER_OR_EQUAL = 2;

    std::mutex serverLock;
    bool initialised = false;
    bool connected = false;
    bool loggedIn = false;
    json state;

    std::string statePath()
    {
        const char* path = std::getenv("ERA_SERVER_STATE");
        return path == nullptr ? "" : path;
    }

    bool loadState()
    {
        std::ifstream in(statePath());
        if (!in)
        {
            return false;
        }
        state = json::parse(in, nullptr, false);
        return state.is_object();
    }

    void saveState()
    {
        std::ofstream(statePath()) << state.dump(2) << '\n';
    }

    std::string lower(std::string text)
    {
        std::transform(text.begin(), text.end(), text.begin(), [](unsigned char c) { return std::tolower(c); });
        return text;
    }

    // "Era.ServerApi.StartRequest" -> "Start"
    std::string baseName(const std::string& requestName)
    {
        std::string name = requestName.substr(requestName.rfind('.') + 1);
        const std::string suffix = "Request";
        if (name.size() > suffix.size() && name.compare(name.size() - suffix.size(), suffix.size(), suffix) == 0)
        {
            name.erase(name.size() - suffix.size());
        }
        return name;
    }

    json answer(const std::string& name, const json& body)
    {
        return json{{name + "Response", body}};
    }

    json refuse(const std::string& name, const std::string& message)
    {
        return json{{name + "Exception", {{"message", message}}}};
    }

    json::iterator findComputer(const std::string& uuid)
    {
        json& computers = state["computers"];
        return std::find_if(computers.begin(), computers.end(),
            [&](const json& c) { return lower(c.value("uuid", "")) == lower(uuid); });
    }

    bool knownSymbol(int symbolId)
    {
        return symbolId >= 1 && symbolId <= SYMBOL_COUNT;
    }

    std::string symbolValue(const json& computer, int symbolId)
    {
        return computer.value(SYMBOLS[symbolId - 1].field, "");
    }

    std::string csvField(const std::string& value)
    {
        std::string field = "\"";
        for (char c : value)
        {
            field += c == '"' ? "\"\"" : std::string(1, c);
        }
        return field + "\"";
    }

    json symbols()
    {
        json list = json::array();
        for (int symbolId = 1; symbolId <= SYMBOL_COUNT; symbolId++)
        {
            const auto& symbol = SYMBOLS[symbolId - 1];
            list.push_back({{"default_label", {{"type", 0}, {"res_id", nullptr}, {"literal", symbol.literal}}},
                {"data_id", symbolId}, {"symbol_id", symbolId}, {"log_id", 0}, {"symbol_data_type", symbol.dataType},
                {"symbol_aggregation", 0}, {"field_of_interest_id", nullptr}});
        }
        return answer("RpcGetAllSymbols", {{"symbols", list}});
    }

    // Does the computer pass one filter of the report?
    bool passes(const json& computer, const json& filter, std::string& error)
    {
        int symbolId = filter.value("symbol_id", 0);
        int op = filter.value("used_operator", 0);
        const json operand = filter.value("operand", json::object());
        std::string wanted;
        if (operand.contains("val_time_date") && !operand["val_time_date"].empty())
        {
            const json& d = operand["val_time_date"][0];
            char text[32];
            std::snprintf(text, sizeof text, "%04d-%02d-%02d %02d:%02d:%02d", d.value("year", 0), d.value("month", 0),
                d.value("day", 0), d.value("hour", 0), d.value("minute", 0), d.value("second", 0));
            wanted = text;
        }
        else if (operand.contains("val_uuid") && !operand["val_uuid"].empty())
        {
            wanted = lower(operand["val_uuid"][0].value("uuid", ""));
        }
        else
        {
            error = "Unsupported filter operand";
            return false;
        }

        if (!knownSymbol(symbolId))
        {
            error = "Unknown symbol " + std::to_string(symbolId);
            return false;
        }
        std::string value = symbolValue(computer, symbolId);
        if (SYMBOLS[symbolId - 1].dataType == DATA_TYPE_UUID)
        {
            value = lower(value);
        }
        if (op == OPERATOR_EQUAL)
        {
            return value == wanted;
        }
        if (op == OPERATOR_GREATER_OR_EQUAL)
        {
            return value >= wanted;
        }
        error = "Unsupported operator " + std::to_string(op);
        return false;
    }

    json report(const json& body)
    {
        const json data = body.value("reportTemplate", json::object()).value("data", json::object());
        const json usedSymbols = data.value("used_symbol", json::array());
        const json filters = data.value("filter", json::array());
        std::string csv;
        for (const json& used : usedSymbols)
        {
            int symbolId = used.value("symbol_id", 0);
            if (!knownSymbol(symbolId))
            {
                return refuse("RpcGenerateReport", "Unknown symbol " + std::to_string(symbolId));
            }
            csv += (csv.empty() ? "" : ",") + csvField(SYMBOLS[symbolId - 1].literal);
        }
        csv += "\n";

        for (const json& computer : state["computers"])
        {
            bool keep = true;
            for (const json& filter : filters)
            {
                std::string error;
                bool passed = passes(computer, filter, error);
                if (!error.empty())
                {
                    return refuse("RpcGenerateReport", error);
                }
                keep = keep && passed;
            }
            if (!keep)
            {
                continue;
            }
            std::string row;
            for (const json& used : usedSymbols)
            {
                row += (row.empty() ? "" : ",") + csvField(symbolValue(computer, used.value("symbol_id", 0)));
            }
            csv += row + "\n";
        }
        return answer("RpcGenerateReport", {{"reportCSV", csv}});
    }

    // Inner request of RpcCeCoreRpcRequest: {"DeactivateRequest": {"computerUuids": [...]}}
    std::string ceCore(const std::string& innerRequest)
    {
        json request = json::parse(innerRequest, nullptr, false);
        if (!request.is_object() || !request.contains("DeactivateRequest"))
        {
            return refuse("CeCore", "Unknown inner request").dump();
        }
        const json uuids = request["DeactivateRequest"].value("computerUuids", json::array());
        for (const json& uuid : uuids)
        {
            if (findComputer(uuid.get<std::string>()) == state["computers"].end())
            {
                return refuse("Deactivate", "Unknown computer " + uuid.get<std::string>()).dump();
            }
        }
        for (const json& uuid : uuids)
        {
            (*findComputer(uuid.get<std::string>()))["activated"] = false;
        }
        saveState();
        return answer("Deactivate", {{"deactivated", uuids.size()}}).dump();
    }

    json serve(const std::string& requestName, const json& body)
    {
        std::string name = baseName(requestName);
        if (name == "Start" || name == "Stop")
        {
            return answer(name, {{"result", true}});
        }
        if (name == "CreateConnection")
        {
            connected = loadState() && body.value("host", "") == state.value("host", "") &&
                body.value("port", 0) == state.value("port", 0);
            loggedIn = false;
            return answer(name, {{"result", connected}});
        }
        if (name == "IsConnectionAlive")
        {
            return answer(name, {{"result", connected}});
        }
        if (name == "CloseConnection")
        {
            connected = loggedIn = false;
            return answer(name, {{"result", true}});
        }
        if (name == "VerifyUserResponse")
        {
            return json{{name, {{"result", body.value("VerifyResult", false)}}}};
        }
        if (name == "RpcAuthLogin")
        {
            if (!connected)
            {
                return refuse(name, "Not connected");
            }
            for (const json& user : state.value("users", json::array()))
            {
                if (user.value("username", "") == body.value("username", "") && user.value("password", "") == body.value("password", ""))
                {
                    loggedIn = true;
                    return answer(name, json::object());
                }
            }
            return refuse(name, "Wrong username or password");
        }
        if (name.rfind("Rpc", 0) == 0 && !loggedIn)
        {
            return refuse(name, "Not logged in");
        }
        if (name == "RpcKeepalive")
        {
            return answer(name, json::object());
        }
        if (name == "RpcGetAllSymbols")
        {
            return symbols();
        }
        if (name == "RpcGenerateReport")
        {
            return report(body);
        }
        if (name == "RpcCeCoreRpc")
        {
            return answer(name, {{"response", ceCore(body.value("request", ""))}});
        }
        if (name == "RpcRemoveComputer")
        {
            json::iterator computer = findComputer(body.value("computerUuid", ""));
            if (computer == state["computers"].end())
            {
                return refuse(name, "Unknown computer " + body.value("computerUuid", ""));
            }
            state["computers"].erase(computer);
            saveState();
            return answer(name, json::object());
        }
        return refuse(name, "Unknown request " + requestName);
    }
}

extern "C"
{
    int era_init_lib()
    {
        std::lock_guard<std::mutex> guard(serverLock);
        if (statePath().empty())
        {
            return ERA_INIT_FAILED;
        }
        initialised = true;
        return ERA_SUCCESS;
    }

    void era_deinit_lib()
    {
        std::lock_guard<std::mutex> guard(serverLock);
        initialised = connected = loggedIn = false;
    }

    // Processes {"requestName": {properties}} and hands back the reply, to be freed with era_free
    int era_process_request(const char* request, char** response)
    {
        std::lock_guard<std::mutex> guard(serverLock);
        *response = nullptr;
        if (!initialised)
        {
            return ERA_NOT_INITIALIZED;
        }
        json parsed = json::parse(request, nullptr, false);
        json reply = parsed.is_object() && parsed.size() == 1 && parsed.begin().value().is_object()
            ? serve(parsed.begin().key(), parsed.begin().value())
            : refuse("Invalid", "A request is one JSON object {\"name\": {properties}}");
        *response = strdup(reply.dump().c_str());
        return ERA_SUCCESS;
    }

    void era_free(char* response)
    {
        std::free(response);
    }
}
