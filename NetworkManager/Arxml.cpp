// The network description (AUTOSAR ARXML, read with pugixml) and the decoding of payloads
// of socket-adaptor PDUs against it.
#include "NetworkManager.h"

#include <algorithm>
#include <cstring>
#include <map>
#include <memory>
#include <mutex>
#include <pugixml.hpp>

struct SignalDef
{
    std::string name, unit, byteOrder;
    unsigned startBit, length;
};

struct PduDef
{
    std::string name;
    unsigned length;
    std::vector<SignalDef> signals;
};

struct SocketConnection
{
    std::string sourceIp, sourcePort, destinationIp, destinationPort;
    std::vector<std::pair<uint32_t, std::shared_ptr<PduDef>>> pdus; // header id, PDU
};

struct CanFrame
{
    uint32_t id;
    unsigned long length, startPosition;
    std::string direction, tx, rx;
    std::vector<std::shared_ptr<PduDef>> pdus;
};

struct PayloadPdu
{
    uint32_t id;
    std::vector<uint8_t> data;
};

static std::mutex descriptionMutex;
static std::vector<SocketConnection> connections;
static std::vector<CanFrame> canFrames;

// Values hold no space and no '>'.
static std::string value(std::string text)
{
    std::replace(text.begin(), text.end(), ' ', '_');
    std::replace(text.begin(), text.end(), '>', '_');
    return text.empty() ? "N/A" : text;
}

static unsigned long number(const pugi::xml_node& node)
{
    return strtoul(node.text().get(), nullptr, 0);
}

class Description
{
public:
    explicit Description(const pugi::xml_document& doc)
    {
        for (const pugi::xpath_node& named : doc.select_nodes("//*[SHORT-NAME]"))
        {
            byName.emplace(named.node().child_value("SHORT-NAME"), named.node());
        }
    }

    // A *-REF is resolved by the last segment of its path, against the SHORT-NAMEs of elements.
    pugi::xml_node resolve(const pugi::xml_node& ref, const char* element) const
    {
        std::string path = ref.text().get();
        auto range = byName.equal_range(path.substr(path.rfind('/') + 1));
        for (auto it = range.first; it != range.second; ++it)
        {
            if (strcmp(it->second.name(), element) == 0)
            {
                return it->second;
            }
        }
        return pugi::xml_node();
    }

    std::shared_ptr<PduDef> pdu(const pugi::xml_node& node)
    {
        std::shared_ptr<PduDef>& pdu = pdus[node.internal_object()];
        if (pdu == nullptr)
        {
            pdu = std::make_shared<PduDef>(PduDef{node.child_value("SHORT-NAME"), static_cast<unsigned>(number(node.child("LENGTH"))), {}});
            for (const pugi::xpath_node& mapping : node.select_nodes(".//I-SIGNAL-TO-I-PDU-MAPPING"))
            {
                pugi::xml_node signal = resolve(mapping.node().child("I-SIGNAL-REF"), "I-SIGNAL");
                pugi::xml_node system = resolve(signal.child("SYSTEM-SIGNAL-REF"), "SYSTEM-SIGNAL");
                pugi::xml_node compu = resolve(system.select_node(".//COMPU-METHOD-REF").node(), "COMPU-METHOD");
                pugi::xml_node unit = resolve(compu.select_node(".//UNIT-REF").node(), "UNIT");
                pdu->signals.push_back({signal.child_value("SHORT-NAME"), unit.child_value("DISPLAY-NAME"), mapping.node().child_value("PACKING-BYTE-ORDER"),
                    static_cast<unsigned>(number(mapping.node().child("START-POSITION"))), static_cast<unsigned>(number(signal.child("LENGTH")))});
            }
        }
        return pdu;
    }

    // The address (in full form) and port of a SOCKET-ADDRESS.
    std::pair<std::string, std::string> socket(const pugi::xml_node& ref) const
    {
        pugi::xml_node address = resolve(ref, "SOCKET-ADDRESS");
        pugi::xml_node endpoint = resolve(address.select_node(".//NETWORK-ENDPOINT-REF").node(), "NETWORK-ENDPOINT");
        pugi::xml_node port = address.select_node(".//UDP-TP-PORT/PORT-NUMBER | .//TCP-TP-PORT/PORT-NUMBER").node();
        return {fullIpv6(endpoint.select_node(".//IPV-6-ADDRESS").node().text().get()), port.text().get()};
    }

private:
    std::multimap<std::string, pugi::xml_node> byName;
    std::map<pugi::xml_node_struct*, std::shared_ptr<PduDef>> pdus;
};

EXPORT int loadArxml(const char16_t* path)
{
    pugi::xml_document doc;
    if (!doc.load_file(fromBstr(path).c_str()))
    {
        return 1;
    }
    Description description(doc);
    std::vector<SocketConnection> newConnections;
    for (const pugi::xpath_node& bundle : doc.select_nodes("//SOCKET-CONNECTION-BUNDLE"))
    {
        auto server = description.socket(bundle.node().child("SERVER-PORT-REF"));
        for (const pugi::xpath_node& connection : bundle.node().select_nodes("BUNDLED-CONNECTIONS/SOCKET-CONNECTION"))
        {
            auto client = description.socket(connection.node().child("CLIENT-PORT-REF"));
            SocketConnection socketConnection{client.first, client.second, server.first, server.second, {}};
            for (const pugi::xpath_node& identifier : connection.node().select_nodes("PDUS/SOCKET-CONNECTION-IPDU-IDENTIFIER"))
            {
                pugi::xml_node triggering = description.resolve(identifier.node().child("PDU-TRIGGERING-REF"), "PDU-TRIGGERING");
                pugi::xml_node pdu = description.resolve(triggering.child("I-PDU-REF"), "I-SIGNAL-I-PDU");
                if (pdu)
                {
                    socketConnection.pdus.push_back({static_cast<uint32_t>(number(identifier.node().child("HEADER-ID"))), description.pdu(pdu)});
                }
            }
            newConnections.push_back(socketConnection);
        }
    }
    std::vector<CanFrame> newCanFrames;
    for (const pugi::xpath_node& triggering : doc.select_nodes("//CAN-FRAME-TRIGGERING"))
    {
        pugi::xml_node node = triggering.node();
        pugi::xml_node frame = description.resolve(node.child("FRAME-REF"), "CAN-FRAME");
        pugi::xml_node port = description.resolve(node.select_node("FRAME-PORT-REFS/FRAME-PORT-REF").node(), "FRAME-PORT");
        CanFrame canFrame{static_cast<uint32_t>(number(node.child("IDENTIFIER"))), number(frame.child("FRAME-LENGTH")), 0, port.child_value("COMMUNICATION-DIRECTION"),
            node.child_value("CAN-FRAME-TX-BEHAVIOR"), node.child_value("CAN-FRAME-RX-BEHAVIOR"), {}};
        for (const pugi::xpath_node& mapping : frame.select_nodes("PDU-TO-FRAME-MAPPINGS/PDU-TO-FRAME-MAPPING"))
        {
            pugi::xml_node pdu = description.resolve(mapping.node().child("PDU-REF"), "I-SIGNAL-I-PDU");
            if (pdu)
            {
                if (canFrame.pdus.empty())
                {
                    canFrame.startPosition = number(mapping.node().child("START-POSITION"));
                }
                canFrame.pdus.push_back(description.pdu(pdu));
            }
        }
        newCanFrames.push_back(canFrame);
    }
    std::lock_guard<std::mutex> lock(descriptionMutex);
    connections = newConnections;
    canFrames = newCanFrames;
    return 0;
}

// Bits start to start+length-1 of the data, from the first byte's most significant bit, as
// Conversions.BinaryToHex writes them; all the data when it is too short.
static std::string signalValue(const std::vector<uint8_t>& data, unsigned start, unsigned length)
{
    std::string bits;
    for (uint8_t byte : data)
    {
        for (int bit = 7; bit >= 0; bit--)
        {
            bits += ((byte >> bit) & 1) ? '1' : '0';
        }
    }
    if (bits.size() >= static_cast<size_t>(start) + length)
    {
        bits = bits.substr(start, length);
    }
    bits.insert(0, (8 - bits.size() % 8) % 8, '0');
    std::vector<uint8_t> bytes;
    for (size_t i = 0; i < bits.size(); i += 8)
    {
        bytes.push_back(static_cast<uint8_t>(std::stoul(bits.substr(i, 8), nullptr, 2)));
    }
    return toHex(bytes.data(), bytes.size());
}

static std::string pduText(int index, const PduDef& pdu, uint32_t headerId, const std::vector<uint8_t>* data)
{
    std::string signals;
    for (size_t i = 0; i < pdu.signals.size(); i++)
    {
        const SignalDef& s = pdu.signals[i];
        std::string sigData = data != nullptr ? signalValue(*data, s.startBit, s.length) : "";
        signals += tagged("SIG" + std::to_string(i), "S_NAME=" + value(s.name) + " U_NAME=" + value(s.unit) + " DATA=" + value(sigData) + " MSB=" + value(s.byteOrder)
            + " ST_POS=" + std::to_string(s.startBit) + " LEN=" + std::to_string(s.length), "");
    }
    return tagged("PDU" + std::to_string(index), "NAME=" + value(pdu.name) + " H_ID=" + std::to_string(headerId) + " LEN=" + std::to_string(pdu.length)
        + " SZ=" + std::to_string(pdu.signals.size()), signals);
}

// The payload as socket-adaptor PDUs: a 4-byte header id, a 4-byte length, then the data.
static std::vector<PayloadPdu> payloadPdus(const std::string& hex)
{
    std::vector<uint8_t> bytes;
    std::vector<PayloadPdu> pdus;
    fromHex(hex, bytes);
    size_t offset = 0;
    while (bytes.size() - offset >= 8)
    {
        const uint8_t* p = bytes.data() + offset;
        uint32_t id = (p[0] << 24) | (p[1] << 16) | (p[2] << 8) | p[3];
        uint32_t length = (p[4] << 24) | (p[5] << 16) | (p[6] << 8) | p[7];
        if (bytes.size() - offset - 8 < length)
        {
            break;
        }
        pdus.push_back({id, std::vector<uint8_t>(p + 8, p + 8 + length)});
        offset += 8 + length;
    }
    return pdus;
}

static std::string parsedDataText(const std::vector<PayloadPdu>& pdus)
{
    std::string content;
    for (size_t i = 0; i < pdus.size(); i++)
    {
        content += tagged("P_DATA" + std::to_string(i), "P_ID=" + std::to_string(pdus[i].id) + " P_LEN=" + std::to_string(pdus[i].data.size())
            + " P_DATA=" + value(toHex(pdus[i].data.data(), pdus[i].data.size())), "");
    }
    return tagged("PARSED_DATA", "SZ=" + std::to_string(pdus.size()), content);
}

static std::string messageText(int index, const SocketConnection& c, int pduCount, const std::string& pdus)
{
    return tagged("MSG" + std::to_string(index), "S_P=" + value(c.sourcePort) + " D_P=" + value(c.destinationPort) + " S_IP=" + value(c.sourceIp)
        + " D_IP=" + value(c.destinationIp) + " SZ=" + std::to_string(pduCount), pdus);
}

// PARSED_DATA and MSGS of a payload, against the connections that the filter accepts.
template <typename Filter>
static BSTR query(const std::string& hex, Filter accepts)
{
    std::vector<PayloadPdu> pdus = payloadPdus(hex);
    std::string messages;
    int count = 0;
    std::lock_guard<std::mutex> lock(descriptionMutex);
    for (const SocketConnection& connection : connections)
    {
        if (!accepts(connection))
        {
            continue;
        }
        std::string content;
        int found = 0;
        for (const PayloadPdu& pdu : pdus)
        {
            for (const auto& known : connection.pdus)
            {
                if (known.first == pdu.id)
                {
                    content += pduText(found++, *known.second, pdu.id, &pdu.data);
                    break;
                }
            }
        }
        if (found > 0)
        {
            messages += messageText(count++, connection, found, content);
        }
    }
    return makeBstr(parsedDataText(pdus) + tagged("MSGS", "SZ=" + std::to_string(count), messages));
}

EXPORT BSTR getParsedDataFromHex(const char16_t* hex_msg)
{
    return makeBstr(parsedDataText(payloadPdus(fromBstr(hex_msg))));
}

EXPORT BSTR arxmlQuerry(const char16_t* hex_data)
{
    return query(fromBstr(hex_data), [](const SocketConnection&) { return true; });
}

static std::string underscored(std::string text)
{
    std::replace(text.begin(), text.end(), ':', '_');
    return text;
}

EXPORT BSTR arxmlQuerry2(const char16_t* querry_rx, const char16_t* querry_tx, const char16_t* hex_data)
{
    std::string rx = fromBstr(querry_rx), tx = fromBstr(querry_tx);
    return query(fromBstr(hex_data), [&](const SocketConnection& c) {
        return rx == "Rx_" + underscored(c.destinationIp) + "_" + c.destinationPort && tx == "Tx_" + underscored(c.sourceIp);
    });
}

EXPORT BSTR getEthernetInfo(int ID)
{
    std::lock_guard<std::mutex> lock(descriptionMutex);
    for (const SocketConnection& c : connections)
    {
        for (const auto& known : c.pdus)
        {
            if (known.first == static_cast<uint32_t>(ID))
            {
                return makeBstr(tagged("PARSED_DATA", "SZ=0", "") + tagged("MSGS", "SZ=1", messageText(0, c, 1, pduText(0, *known.second, known.first, nullptr))));
            }
        }
    }
    return makeBstr("N/A");
}

EXPORT BSTR getCANinfo(int ID)
{
    std::lock_guard<std::mutex> lock(descriptionMutex);
    std::string messages;
    int count = 0;
    for (const CanFrame& frame : canFrames)
    {
        if (frame.id != static_cast<uint32_t>(ID))
        {
            continue;
        }
        std::string pdus;
        for (size_t i = 0; i < frame.pdus.size(); i++)
        {
            pdus += pduText(static_cast<int>(i), *frame.pdus[i], frame.id, nullptr);
        }
        messages += tagged("MSG" + std::to_string(count++), "", tagged("ID", "", std::to_string(frame.id)) + tagged("DLC", "", std::to_string(frame.length))
            + tagged("START_POS", "", std::to_string(frame.startPosition)) + tagged("COM_DIR", "", value(frame.direction)) + tagged("TX", "", value(frame.tx))
            + tagged("RX", "", value(frame.rx)) + tagged("PDU_SIZE", "", std::to_string(frame.pdus.size())) + pdus);
    }
    return makeBstr(count == 0 ? "N/A" : tagged("MSG_SIZE", "", std::to_string(count)) + messages);
}
