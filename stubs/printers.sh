#!/bin/sh
# Stand-in for the Windows printers of a client machine: starts CUPS and adds two queues that keep
# what they print in the spool (/var/spool/cups/d<job>-001): PDF for the Generic driver and
# Labels, a raw queue, for the ZPL driver. Run as root; `lpstat -W completed -o` lists done jobs.
set -e
grep -q '^PreserveJobFiles Yes' /etc/cups/cupsd.conf || echo 'PreserveJobFiles Yes' >> /etc/cups/cupsd.conf
grep -q '^FileDevice Yes' /etc/cups/cups-files.conf || echo 'FileDevice Yes' >> /etc/cups/cups-files.conf
# A cupsd that the package already started reloads the settings above on SIGHUP.
pkill -HUP -x cupsd || cupsd
sleep 1
for i in $(seq 50); do lpstat -r >/dev/null 2>&1 && break; sleep 0.2; done
for queue in PDF Labels; do
  lpadmin -p "$queue" -E -v file:///dev/null -m raw 2>/dev/null
done
lpstat -p
