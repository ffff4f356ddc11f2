/*
 * Stand-in for the Netbios call of Windows' netapi32.dll, loaded by Mono as libnetapi32.so.
 * It answers the three commands DeviceProxyServiceImpl.GetMACAddress sends: NCBENUM lists one
 * LAN adapter (number 0), NCBRESET resets it, and NCBASTAT with an IPv4 address as call name
 * returns the hardware address of this machine's interface that holds that address.
 * Other commands and failures give the NetBIOS return codes.
 */
#include <string.h>
#include <ifaddrs.h>
#include <netinet/in.h>
#include <arpa/inet.h>
#include <netpacket/packet.h>

#define NCBRESET 0x32
#define NCBASTAT 0x33
#define NCBENUM 0x37
#define NRC_GOODRET 0x00
#define NRC_BUFLEN 0x01
#define NRC_ILLCMD 0x03
#define NRC_CMDTMO 0x05
#define NRC_BRIDGE 0x23
#define ADAPTER_STATUS_SIZE 60

/* NCB in its 64-bit Windows layout. */
typedef struct NCB {
    unsigned char ncb_command, ncb_retcode, ncb_lsn, ncb_num;
    unsigned char *ncb_buffer;
    unsigned short ncb_length;
    unsigned char ncb_callname[16], ncb_name[16];
    unsigned char ncb_rto, ncb_sto;
    void *ncb_post;
    unsigned char ncb_lana_num, ncb_cmd_cplt;
    unsigned char ncb_reserve[18];
    void *ncb_event;
} NCB;

/* Copies the hardware address of the interface holding ip into mac; 0 when one is found. */
static int hardware_address_of(const char *ip, unsigned char mac[6])
{
    struct ifaddrs *list, *a, *b;
    struct in_addr wanted;
    int found = -1;
    if (inet_pton(AF_INET, ip, &wanted) != 1 || getifaddrs(&list) != 0)
        return -1;
    for (a = list; a && found; a = a->ifa_next) {
        if (!a->ifa_addr || a->ifa_addr->sa_family != AF_INET ||
            ((struct sockaddr_in *)a->ifa_addr)->sin_addr.s_addr != wanted.s_addr)
            continue;
        for (b = list; b && found; b = b->ifa_next) {
            if (b->ifa_addr && b->ifa_addr->sa_family == AF_PACKET && strcmp(a->ifa_name, b->ifa_name) == 0) {
                memcpy(mac, ((struct sockaddr_ll *)b->ifa_addr)->sll_addr, 6);
                found = 0;
            }
        }
    }
    freeifaddrs(list);
    return found;
}

static unsigned char run(NCB *ncb)
{
    char name[17];
    unsigned char mac[6];
    int n;
    switch (ncb->ncb_command) {
    case NCBENUM:
        if (ncb->ncb_length < 2)
            return NRC_BUFLEN;
        ncb->ncb_buffer[0] = 1;
        ncb->ncb_buffer[1] = 0;
        return NRC_GOODRET;
    case NCBRESET:
        return ncb->ncb_lana_num == 0 ? NRC_GOODRET : NRC_BRIDGE;
    case NCBASTAT:
        if (ncb->ncb_lana_num != 0)
            return NRC_BRIDGE;
        if (ncb->ncb_length < ADAPTER_STATUS_SIZE)
            return NRC_BUFLEN;
        memcpy(name, ncb->ncb_callname, 16);
        for (n = 16; n > 0 && (name[n - 1] == ' ' || name[n - 1] == '\0'); n--)
            ;
        name[n] = '\0';
        if (hardware_address_of(name, mac) != 0)
            return NRC_CMDTMO;
        memset(ncb->ncb_buffer, 0, ADAPTER_STATUS_SIZE);
        memcpy(ncb->ncb_buffer, mac, 6);
        return NRC_GOODRET;
    default:
        return NRC_ILLCMD;
    }
}

unsigned char Netbios(NCB *ncb)
{
    ncb->ncb_retcode = ncb->ncb_cmd_cplt = run(ncb);
    return ncb->ncb_retcode;
}
