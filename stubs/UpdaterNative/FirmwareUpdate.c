/*
 * Stand-in for the maker's FirmwareUpdate program, which a self-extracting updater unpacks and
 * starts, and which cannot be had. The updater library stand-in (updater.c) unpacks and starts
 * this one. It listens on 127.0.0.1:8124 and answers every message it reads with the number of
 * bytes it has taken on that connection ("OK <count>"), which is how the library learns how much
 * of an updater file has been received. It runs until it is killed.
 */
#include <arpa/inet.h>
#include <netinet/in.h>
#include <signal.h>
#include <stdio.h>
#include <string.h>
#include <sys/socket.h>
#include <unistd.h>

#define PORT 8124

int main(void)
{
    int server = socket(AF_INET, SOCK_STREAM, 0);
    int on = 1;
    struct sockaddr_in addr;

    signal(SIGPIPE, SIG_IGN);
    if (server < 0)
        return 1;
    setsockopt(server, SOL_SOCKET, SO_REUSEADDR, &on, sizeof(on));
    memset(&addr, 0, sizeof(addr));
    addr.sin_family = AF_INET;
    addr.sin_port = htons(PORT);
    addr.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
    if (bind(server, (struct sockaddr *)&addr, sizeof(addr)) < 0 || listen(server, 4) < 0)
    {
        perror("FirmwareUpdate");
        return 1;
    }

    for (;;)
    {
        int client = accept(server, NULL, NULL);
        char buffer[65536];
        long long taken = 0;
        ssize_t n;

        if (client < 0)
            continue;
        while ((n = read(client, buffer, sizeof(buffer))) > 0)
        {
            char answer[64];
            int length;

            taken += n;
            length = snprintf(answer, sizeof(answer), "OK %lld\n", taken);
            if (write(client, answer, length) != length)
                break;
        }
        close(client);
    }
}
