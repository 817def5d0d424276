// Logs: libpcap's classic .pcap, and .blf (a LOGG file header, then one uncompressed LOBJ
// Ethernet frame object per frame).
#include "NetworkManager.h"

#include <cstring>
#include <ctime>
#include <fstream>
#include <iterator>
#include <pcap/pcap.h>
#include <sys/time.h>

static const uint32_t blfHeaderSize = 144;
static const uint16_t objectHeaderSize = 32;
static const uint32_t ethernetFrameEx = 120;
static const size_t frameFieldsSize = 32;

// The frames of `count` nodes <anyTag>HEX</anyTag>, in order.
static std::vector<std::vector<uint8_t>> readFrames(const std::string& text, int count)
{
    std::vector<std::vector<uint8_t>> frames;
    size_t position = 0;
    for (int i = 0; i < count; i++)
    {
        size_t open = text.find('<', position);
        size_t close = text.find('>', open);
        if (open == std::string::npos || close == std::string::npos)
        {
            break;
        }
        std::string name = text.substr(open + 1, close - open - 1);
        size_t end = text.find("</" + name + ">", close);
        if (end == std::string::npos)
        {
            break;
        }
        std::vector<uint8_t> frame;
        if (fromHex(text.substr(close + 1, end - close - 1), frame) && !frame.empty())
        {
            frames.push_back(frame);
        }
        position = end + name.size() + 3;
    }
    return frames;
}

static std::string packetsText(const std::vector<std::string>& packets)
{
    std::string content;
    for (size_t i = 0; i < packets.size(); i++)
    {
        content += tagged("PACKET" + std::to_string(i), "", packets[i]);
    }
    return tagged("PACKETS", "SZ=" + std::to_string(packets.size()), content);
}

EXPORT int savePcap(const char16_t* packets, int packetsCount, const char16_t* filePath)
{
    pcap_t* dead = pcap_open_dead(DLT_EN10MB, 65535);
    pcap_dumper_t* dumper = pcap_dump_open(dead, fromBstr(filePath).c_str());
    if (dumper == nullptr)
    {
        pcap_close(dead);
        return 1;
    }
    pcap_pkthdr header = {};
    gettimeofday(&header.ts, nullptr);
    for (const std::vector<uint8_t>& frame : readFrames(fromBstr(packets), packetsCount))
    {
        header.caplen = header.len = static_cast<bpf_u_int32>(frame.size());
        pcap_dump(reinterpret_cast<u_char*>(dumper), &header, frame.data());
    }
    pcap_dump_close(dumper);
    pcap_close(dead);
    return 0;
}

EXPORT BSTR loadPcap(const char16_t* file_path)
{
    char error[PCAP_ERRBUF_SIZE];
    pcap_t* file = pcap_open_offline(fromBstr(file_path).c_str(), error);
    if (file == nullptr)
    {
        return makeBstr("N/A");
    }
    std::vector<std::string> packets;
    pcap_pkthdr* header;
    const u_char* frame;
    while (pcap_next_ex(file, &header, &frame) == 1)
    {
        packets.push_back(packetText(header->ts.tv_sec, header->ts.tv_usec, frame, header->caplen));
    }
    pcap_close(file);
    return makeBstr(packetsText(packets));
}

template <typename T>
static void put(std::vector<uint8_t>& out, size_t offset, T value)
{
    memcpy(out.data() + offset, &value, sizeof value);
}

template <typename T>
static T get(const std::vector<uint8_t>& in, size_t offset)
{
    T value;
    memcpy(&value, in.data() + offset, sizeof value);
    return value;
}

EXPORT int saveBlf(const char16_t* packets, int packetsCount, const char16_t* filePath)
{
    std::vector<std::vector<uint8_t>> frames = readFrames(fromBstr(packets), packetsCount);
    std::vector<uint8_t> file(blfHeaderSize);
    memcpy(file.data(), "LOGG", 4);
    put<uint32_t>(file, 4, blfHeaderSize);
    put<uint32_t>(file, 32, static_cast<uint32_t>(frames.size()));
    // Measurement start time as a SYSTEMTIME; every frame's timestamp is 0 ns after it.
    time_t now = time(nullptr);
    tm utc;
    gmtime_r(&now, &utc);
    uint16_t start[8] = {static_cast<uint16_t>(utc.tm_year + 1900), static_cast<uint16_t>(utc.tm_mon + 1), static_cast<uint16_t>(utc.tm_wday),
        static_cast<uint16_t>(utc.tm_mday), static_cast<uint16_t>(utc.tm_hour), static_cast<uint16_t>(utc.tm_min), static_cast<uint16_t>(utc.tm_sec), 0};
    memcpy(file.data() + 40, start, sizeof start);
    memcpy(file.data() + 56, start, sizeof start);
    for (const std::vector<uint8_t>& frame : frames)
    {
        uint32_t objectSize = static_cast<uint32_t>(objectHeaderSize + frameFieldsSize + frame.size());
        size_t offset = file.size();
        file.resize(offset + objectSize + objectSize % 4);
        memcpy(file.data() + offset, "LOBJ", 4);
        put<uint16_t>(file, offset + 4, objectHeaderSize);
        put<uint16_t>(file, offset + 6, 1);
        put<uint32_t>(file, offset + 8, objectSize);
        put<uint32_t>(file, offset + 12, ethernetFrameEx);
        put<uint32_t>(file, offset + 16, 2); // timestamps in nanoseconds
        size_t fields = offset + objectHeaderSize;
        put<uint16_t>(file, fields, static_cast<uint16_t>(frameFieldsSize));
        put<uint16_t>(file, fields + 4, 1); // channel
        put<uint16_t>(file, fields + 22, static_cast<uint16_t>(frame.size()));
        memcpy(file.data() + fields + frameFieldsSize, frame.data(), frame.size());
    }
    put<uint64_t>(file, 16, file.size());
    put<uint64_t>(file, 24, file.size());
    std::ofstream out(fromBstr(filePath), std::ios::binary);
    out.write(reinterpret_cast<const char*>(file.data()), static_cast<std::streamsize>(file.size()));
    return out.good() ? 0 : 1;
}

EXPORT BSTR loadBlf(const char16_t* file_path)
{
    std::ifstream in(fromBstr(file_path), std::ios::binary);
    std::vector<uint8_t> file((std::istreambuf_iterator<char>(in)), std::istreambuf_iterator<char>());
    if (file.size() < blfHeaderSize || memcmp(file.data(), "LOGG", 4) != 0)
    {
        return makeBstr("N/A");
    }
    const uint16_t* start = reinterpret_cast<const uint16_t*>(file.data() + 40);
    tm utc = {};
    utc.tm_year = start[0] - 1900;
    utc.tm_mon = start[1] - 1;
    utc.tm_mday = start[3];
    utc.tm_hour = start[4];
    utc.tm_min = start[5];
    utc.tm_sec = start[6];
    uint64_t startNs = static_cast<uint64_t>(timegm(&utc)) * 1000000000ULL + start[7] * 1000000ULL;
    std::vector<std::string> packets;
    size_t offset = get<uint32_t>(file, 4);
    while (offset + 16 <= file.size() && memcmp(file.data() + offset, "LOBJ", 4) == 0)
    {
        uint16_t headerSize = get<uint16_t>(file, offset + 4);
        uint32_t objectSize = get<uint32_t>(file, offset + 8);
        if (objectSize < 16 || offset + objectSize > file.size())
        {
            break;
        }
        size_t fields = offset + headerSize;
        if (get<uint32_t>(file, offset + 12) == ethernetFrameEx && headerSize >= objectHeaderSize && fields + frameFieldsSize <= offset + objectSize)
        {
            uint16_t frameLength = get<uint16_t>(file, fields + 22);
            uint64_t ns = get<uint64_t>(file, offset + 24) * (get<uint32_t>(file, offset + 16) == 1 ? 10000 : 1) + startNs;
            if (fields + frameFieldsSize + frameLength <= offset + objectSize)
            {
                packets.push_back(packetText(static_cast<long>(ns / 1000000000), static_cast<long>(ns % 1000000000 / 1000), file.data() + fields + frameFieldsSize, frameLength));
            }
        }
        offset += objectSize + objectSize % 4;
    }
    return makeBstr(packetsText(packets));
}
