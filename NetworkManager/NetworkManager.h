// NetworkManager: the native library behind AutoEthernetAnalyser's DllImports.
// Strings cross the boundary as BSTRs (shared/DESIGN.md); answers are tagged text.
#pragma once
#include <cstdint>
#include <string>
#include <vector>

#define EXPORT extern "C" __attribute__((visibility("default")))

typedef char16_t* BSTR;

// A BSTR that Mono frees: a 4-byte length in bytes, the UTF-16 units, a 0 unit.
BSTR makeBstr(const std::string& text);
std::string fromBstr(const char16_t* text);

std::string toHex(const uint8_t* data, size_t size);
// False when the text is not an even number of hex digits.
bool fromHex(const std::string& hex, std::vector<uint8_t>& bytes);

// <name params>content</name>, with N/A for empty content.
std::string tagged(const std::string& name, const std::string& params, const std::string& content);

// An IPv6 address in full lower-case form; other text comes back unchanged.
std::string fullIpv6(const std::string& address);

// The packet text of one Ethernet frame: INFO, DATA and ROUGH_PACKET.
std::string packetText(long seconds, long microseconds, const uint8_t* frame, size_t size);
