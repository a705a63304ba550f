/*
 * Stand-in for the Windows DLL netapi32.dll: only the functions that this project calls.
 *
 * Netbios(NCB*): NCBENUM lists one LANA for each network interface of this machine that has a hardware
 * address (not loopback), in the order of the system's interface indexes; NCBRESET accepts such a LANA;
 * NCBASTAT fills ADAPTER_STATUS with that interface's MAC address (adapter type 0xFE, Ethernet).
 */
#define _GNU_SOURCE
#include <ifaddrs.h>
#include <linux/if_packet.h>
#include <net/if.h>
#include <stdint.h>
#include <string.h>
#include <sys/socket.h>

#define NCBRESET 0x32
#define NCBASTAT 0x33
#define NCBENUM 0x37
#define NRC_GOODRET 0x00
#define NRC_BUFLEN 0x01
#define NRC_ILLCMD 0x03
#define NRC_BRIDGE 0x23
#define MAX_LANA 254

typedef struct _NCB {
	uint8_t ncb_command, ncb_retcode, ncb_lsn, ncb_num;
	uint8_t *ncb_buffer;
	uint16_t ncb_length;
	uint8_t ncb_callname[16], ncb_name[16];
	uint8_t ncb_rto, ncb_sto;
	void (*ncb_post)(struct _NCB *);
	uint8_t ncb_lana_num, ncb_cmd_cplt;
	uint8_t ncb_reserve[sizeof(void *) == 8 ? 18 : 10];
	void *ncb_event;
} NCB;

/* The MAC addresses of the interfaces, one per LANA; returns their count. */
static int adapters(uint8_t macs[][6], int max)
{
	struct ifaddrs *list, *ifa;
	int n = 0, i, lowest, last = 0, index;
	if (getifaddrs(&list) != 0)
		return 0;
	for (;;) { /* by interface index */
		lowest = 0;
		for (ifa = list; ifa != NULL; ifa = ifa->ifa_next) {
			struct sockaddr_ll *sll = (struct sockaddr_ll *)ifa->ifa_addr;
			if (sll == NULL || sll->sll_family != AF_PACKET || (ifa->ifa_flags & IFF_LOOPBACK) || sll->sll_halen != 6)
				continue;
			for (i = 0; i < 6 && sll->sll_addr[i] == 0; i++)
				;
			index = sll->sll_ifindex;
			if (i < 6 && index > last && (lowest == 0 || index < lowest)) {
				lowest = index;
				if (n < max)
					memcpy(macs[n], sll->sll_addr, 6);
			}
		}
		if (lowest == 0 || n >= max)
			break;
		last = lowest;
		n++;
	}
	freeifaddrs(list);
	return n;
}

uint8_t Netbios(NCB *ncb)
{
	uint8_t macs[MAX_LANA][6];
	int n = adapters(macs, MAX_LANA), i;
	uint8_t rc = NRC_GOODRET;
	switch (ncb->ncb_command) {
	case NCBENUM: /* LANA_ENUM: length, lana[] */
		if (ncb->ncb_length < 1 + n) {
			rc = NRC_BUFLEN;
			break;
		}
		ncb->ncb_buffer[0] = (uint8_t)n;
		for (i = 0; i < n; i++)
			ncb->ncb_buffer[1 + i] = (uint8_t)i;
		break;
	case NCBRESET:
		if (ncb->ncb_lana_num >= n)
			rc = NRC_BRIDGE;
		break;
	case NCBASTAT: /* ADAPTER_STATUS (60 bytes), no names */
		if (ncb->ncb_lana_num >= n)
			rc = NRC_BRIDGE;
		else if (ncb->ncb_length < 60)
			rc = NRC_BUFLEN;
		else {
			memset(ncb->ncb_buffer, 0, 60);
			memcpy(ncb->ncb_buffer, macs[ncb->ncb_lana_num], 6);
			ncb->ncb_buffer[6] = 3;    /* rev_major */
			ncb->ncb_buffer[8] = 0xFE; /* adapter_type: Ethernet */
			ncb->ncb_length = 60;
		}
		break;
	default:
		rc = NRC_ILLCMD;
	}
	ncb->ncb_retcode = ncb->ncb_cmd_cplt = rc;
	return rc;
}
