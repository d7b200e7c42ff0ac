#!/usr/bin/env bash
# Stand-in host for Windows (../shared/HOST.md): Debian's packages, cupsd as the print spooler
# with the agent's printer queues and their record in the registry, the winspool.drv stand-in
# built from C, and netprinter.py as RAW 9100 network printers on 127.0.0.1 and 127.0.0.2.
# Idempotent: quick when everything is there.
set -e
here=$(cd "$(dirname "$0")" && pwd)
pkgs="mono-complete xvfb xauth cups printer-driver-cups-pdf chromium poppler-utils gcc python3"
if ! dpkg -s $pkgs >/dev/null 2>&1; then
    apt-get update -q
    DEBIAN_FRONTEND=noninteractive apt-get install -y -q $pkgs
fi

# cups-pdf writes every job as a PDF into one folder that runs and tests read, the job id in
# each name so that jobs of one title do not overwrite each other.
pdf_out=${WPA_PDF_OUT:-/var/spool/cups-pdf/out}
mkdir -p "$pdf_out" && chmod 1777 "$pdf_out"
sed -i -e "s|^Out .*|Out $pdf_out|" -e "s|^#\?Label .*|Label 2|" /etc/cups/cups-pdf.conf

if ! lpstat -r 2>/dev/null | grep -q "is running"; then
    /usr/sbin/cupsd
    for i in $(seq 50); do lpstat -r 2>/dev/null | grep -q "is running" && break; sleep 0.2; done
fi

pdf_model=$(lpinfo -m | awk '/CUPS-PDF/ { print $1; exit }')
add_queue() {
    lpstat -p "$1" >/dev/null 2>&1 || lpadmin -p "$1" -E -v "$2" -m "$3" 2>/dev/null
}
# The PDF queues are printers: CUPS's filters make every copy a page of the PDF, and PDFs
# pass through pdftocairo, which keeps their text readable. ("Microsoft Print to PDF" itself
# can't be a CUPS name, which takes no spaces.)
for q in XP-80C HP-LaserJet-A4 Microsoft_Print_to_PDF; do
    add_queue $q cups-pdf:/ "$pdf_model"
    lpoptions -p $q | grep -q pdftops-renderer=pdftocairo || lpadmin -p $q -o pdftops-renderer-default=pdftocairo
    grep -q cupsManualCopies /etc/cups/ppd/$q.ppd || sed -i '/^\*PCFileName/a *cupsManualCopies: True' /etc/cups/ppd/$q.ppd
done
add_queue RAW-9100 socket://127.0.0.1:9100 raw
lpstat -d 2>/dev/null | grep -q XP-80C || lpadmin -d XP-80C

# The spooler's record of each queue in the registry (record-queue; bin/powershell.exe's
# Add-Printer writes it for the queues it makes).
record_queue() {
    [ -f "/etc/mono/registry/LocalMachine/system/currentcontrolset/control/print/printers/${1,,}/values.xml" ] ||
        "$here/record-queue" "$@"
}
record_queue XP-80C USB001 "XP-80C Printer"
record_queue HP-LaserJet-A4 USB002 "HP LaserJet A4"
record_queue Microsoft_Print_to_PDF PORTPROMPT: "Microsoft Print To PDF"
record_queue RAW-9100 IP_127.0.0.1 "Generic / Text Only"

# winspool.drv for [DllImport("winspool.drv")]: Mono loads libwinspool.drv.so.
lib="$here/winspool/libwinspool.drv.so"
if [ ! -f "$lib" ] || [ "$here/winspool/winspool.c" -nt "$lib" ]; then
    gcc -shared -fPIC -O2 -o "$lib" "$here/winspool/winspool.c"
fi

# The network printers on 127.0.0.1:9100 and 127.0.0.2:9100.
net_out=${WPA_NETPRINTER_OUT:-/var/spool/netprinter}
pidfile=/run/wpa-netprinter.pid
if ! { [ -f "$pidfile" ] && kill -0 "$(cat "$pidfile")" 2>/dev/null; }; then
    mkdir -p "$net_out"
    nohup python3 "$here/netprinter.py" "$net_out" >/dev/null 2>&1 &
    echo $! > "$pidfile"
    sleep 0.5
fi
