// Devices and live capture through libpcap.
#include "NetworkManager.h"

#include <arpa/inet.h>
#include <atomic>
#include <cstdlib>
#include <deque>
#include <mutex>
#include <pcap/pcap.h>
#include <unistd.h>

struct CONNECTION
{
    BSTR NAME, IPv4, IPv6, DESCRIPTION;
};

struct CONNECTIONS
{
    uint32_t connections_size;
    CONNECTION* connections;
};

static pcap_t* device = nullptr;
// Held by packetCapture while it runs, so the device is closed only after it has returned.
static std::mutex captureMutex;
static std::mutex queueMutex;
static std::deque<std::string> packetQueue;
static std::atomic<int> sniffIsOk{0};

// Closes the open device, if any, and drops its queued packets; captureMutex is held.
static void replaceDevice(pcap_t* opened)
{
    if (device != nullptr)
    {
        pcap_close(device);
    }
    device = opened;
    std::lock_guard<std::mutex> queueLock(queueMutex);
    packetQueue.clear();
}

EXPORT CONNECTIONS* getAllDevices()
{
    static CONNECTIONS table = {0, nullptr};
    std::vector<CONNECTION> list;
    pcap_if_t* devices = nullptr;
    char error[PCAP_ERRBUF_SIZE];
    if (pcap_findalldevs(&devices, error) == 0)
    {
        for (pcap_if_t* d = devices; d != nullptr; d = d->next)
        {
            std::string ipv4 = "N/A", ipv6 = "N/A";
            char text[INET6_ADDRSTRLEN];
            for (pcap_addr_t* a = d->addresses; a != nullptr; a = a->next)
            {
                if (a->addr != nullptr && a->addr->sa_family == AF_INET && ipv4 == "N/A")
                {
                    ipv4 = inet_ntop(AF_INET, &reinterpret_cast<sockaddr_in*>(a->addr)->sin_addr, text, sizeof text);
                }
                if (a->addr != nullptr && a->addr->sa_family == AF_INET6 && ipv6 == "N/A")
                {
                    ipv6 = inet_ntop(AF_INET6, &reinterpret_cast<sockaddr_in6*>(a->addr)->sin6_addr, text, sizeof text);
                }
            }
            list.push_back({makeBstr(d->name), makeBstr(ipv4), makeBstr(ipv6), makeBstr(d->description != nullptr ? d->description : "N/A")});
        }
        pcap_freealldevs(devices);
    }
    // The caller frees the strings; the records are replaced at the next call.
    free(table.connections);
    table.connections_size = static_cast<uint32_t>(list.size());
    table.connections = static_cast<CONNECTION*>(malloc(sizeof(CONNECTION) * (list.size() + 1)));
    std::copy(list.begin(), list.end(), table.connections);
    return &table;
}

EXPORT int openPcapDevice(const char16_t* devName)
{
    std::lock_guard<std::mutex> lock(captureMutex);
    char error[PCAP_ERRBUF_SIZE];
    pcap_t* opened = pcap_create(fromBstr(devName).c_str(), error);
    if (opened == nullptr)
    {
        return 1;
    }
    pcap_set_snaplen(opened, 65535);
    pcap_set_promisc(opened, 1);
    pcap_set_timeout(opened, 100);
    pcap_set_immediate_mode(opened, 1);
    // Non-blocking, so that packetCapture sees the flag even when no packet comes.
    if (pcap_activate(opened) < 0 || pcap_setnonblock(opened, 1, error) != 0)
    {
        pcap_close(opened);
        return 1;
    }
    replaceDevice(opened);
    return 0;
}

EXPORT void setSniffIsOk(int new_sniff_is_ok)
{
    sniffIsOk = new_sniff_is_ok;
}

EXPORT void packetCapture()
{
    std::lock_guard<std::mutex> lock(captureMutex);
    while (sniffIsOk != 0 && device != nullptr)
    {
        pcap_pkthdr* header;
        const u_char* frame;
        int result = pcap_next_ex(device, &header, &frame);
        if (result < 0)
        {
            break;
        }
        if (result == 0)
        {
            usleep(1000);
        }
        else
        {
            std::string text = packetText(header->ts.tv_sec, header->ts.tv_usec, frame, header->caplen);
            std::lock_guard<std::mutex> queueLock(queueMutex);
            packetQueue.push_back(text);
        }
    }
}

EXPORT BSTR getOnePacketQueue()
{
    std::lock_guard<std::mutex> lock(queueMutex);
    if (packetQueue.empty())
    {
        return makeBstr("N/A");
    }
    std::string text = packetQueue.front();
    packetQueue.pop_front();
    return makeBstr(text);
}

EXPORT int closePcapDevice()
{
    std::lock_guard<std::mutex> lock(captureMutex);
    replaceDevice(nullptr);
    return 0;
}

EXPORT void sleepMicroseconds(int us)
{
    usleep(us);
}
