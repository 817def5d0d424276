#include "NetworkManager.h"

#include <arpa/inet.h>
#include <codecvt>
#include <cstdlib>
#include <cstring>
#include <locale>

BSTR makeBstr(const std::string& text)
{
    std::u16string units = std::wstring_convert<std::codecvt_utf8_utf16<char16_t>, char16_t>().from_bytes(text);
    uint32_t bytes = static_cast<uint32_t>(units.size() * 2);
    char* block = static_cast<char*>(malloc(4 + bytes + 2));
    memcpy(block, &bytes, 4);
    memcpy(block + 4, units.data(), bytes);
    memset(block + 4 + bytes, 0, 2);
    return reinterpret_cast<BSTR>(block + 4);
}

std::string fromBstr(const char16_t* text)
{
    if (text == nullptr)
    {
        return "";
    }
    return std::wstring_convert<std::codecvt_utf8_utf16<char16_t>, char16_t>().to_bytes(text);
}

std::string toHex(const uint8_t* data, size_t size)
{
    static const char digits[] = "0123456789ABCDEF";
    std::string hex;
    for (size_t i = 0; i < size; i++)
    {
        hex += digits[data[i] >> 4];
        hex += digits[data[i] & 15];
    }
    return hex;
}

bool fromHex(const std::string& hex, std::vector<uint8_t>& bytes)
{
    bytes.clear();
    if (hex.size() % 2 != 0 || hex.find_first_not_of("0123456789abcdefABCDEF") != std::string::npos)
    {
        return false;
    }
    for (size_t i = 0; i < hex.size(); i += 2)
    {
        bytes.push_back(static_cast<uint8_t>(std::stoul(hex.substr(i, 2), nullptr, 16)));
    }
    return true;
}

std::string tagged(const std::string& name, const std::string& params, const std::string& content)
{
    return "<" + name + (params.empty() ? "" : " " + params) + ">" + (content.empty() ? "N/A" : content) + "</" + name + ">";
}

std::string fullIpv6(const std::string& address)
{
    uint8_t bytes[16];
    if (inet_pton(AF_INET6, address.c_str(), bytes) != 1)
    {
        return address;
    }
    char text[40];
    for (int i = 0; i < 8; i++)
    {
        snprintf(text + i * 5, 6, i < 7 ? "%02x%02x:" : "%02x%02x", bytes[2 * i], bytes[2 * i + 1]);
    }
    return text;
}

static unsigned be16(const uint8_t* p) { return (p[0] << 8) | p[1]; }

std::string packetText(long seconds, long microseconds, const uint8_t* frame, size_t size)
{
    std::string source = "N/A", destination = "N/A", sourcePort = "N/A", destinationPort = "N/A", payload;
    size_t offset = 14;
    unsigned etherType = size >= 14 ? be16(frame + 12) : 0;
    while ((etherType == 0x8100 || etherType == 0x88A8) && size >= offset + 4)
    {
        etherType = be16(frame + offset + 2);
        offset += 4;
    }
    unsigned protocol = 0;
    size_t transport = 0, end = size;
    char text[INET6_ADDRSTRLEN];
    if (etherType == 0x86DD && size >= offset + 40)
    {
        source = fullIpv6(inet_ntop(AF_INET6, frame + offset + 8, text, sizeof text));
        destination = fullIpv6(inet_ntop(AF_INET6, frame + offset + 24, text, sizeof text));
        end = std::min(size, offset + 40 + be16(frame + offset + 4));
        protocol = frame[offset + 6];
        transport = offset + 40;
        // Hop-by-hop, routing and destination options headers are stepped over.
        while ((protocol == 0 || protocol == 43 || protocol == 60) && end >= transport + 8)
        {
            protocol = frame[transport];
            transport += 8 + frame[transport + 1] * 8;
        }
    }
    else if (etherType == 0x0800 && size >= offset + 20)
    {
        source = inet_ntop(AF_INET, frame + offset + 12, text, sizeof text);
        destination = inet_ntop(AF_INET, frame + offset + 16, text, sizeof text);
        end = std::min(size, offset + be16(frame + offset + 2));
        protocol = frame[offset + 9];
        transport = offset + (frame[offset] & 15) * 4;
    }
    size_t data = 0;
    if (protocol == 17 && end >= transport + 8)
    {
        data = transport + 8;
        end = std::min(end, transport + be16(frame + transport + 4));
    }
    else if (protocol == 6 && end >= transport + 20)
    {
        data = transport + (frame[transport + 12] >> 4) * 4;
    }
    if (data != 0)
    {
        sourcePort = std::to_string(be16(frame + transport));
        destinationPort = std::to_string(be16(frame + transport + 2));
        if (end > data)
        {
            payload = toHex(frame + data, end - data);
        }
    }
    char time[48];
    snprintf(time, sizeof time, "%ld.%06ld", seconds, microseconds);
    return tagged("INFO", std::string("time=") + time + " sIPv6=" + source + " dIPv6=" + destination + " sPort=" + sourcePort + " dPort=" + destinationPort, "")
        + tagged("DATA", "", payload) + tagged("ROUGH_PACKET", "", toHex(frame, size));
}
