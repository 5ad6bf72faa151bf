#!/bin/sh
# Plugs the fingerprint scanner stand-in $1 in: futronic, pb510, morpho or uru (none or empty: no
# scanner). The scanner announces itself to the WMI stand-in as Windows lists a USB device: its
# line (VID/PID) in the device file (WMI_DEVICES_FILE, default wmi-devices.txt), in place of the
# line of a scanner plugged in before.
case "$1" in
    futronic) id='VID_1491&PID_0088\FS80-0001|Description=Futronic FS80' ;;
    pb510) id='VID_1E25&PID_2140\PB510-0001|Description=PB510' ;;
    morpho) id='VID_079B&PID_0047\MSO1300-0001|Description=MorphoSmart MSO 1300' ;;
    uru) id='VID_05BA&PID_000B\URU4500-0001|Description=U.are.U 4500' ;;
    ''|none) id= ;;
    *) echo "unknown fingerprint scanner $1 (futronic, pb510, morpho, uru)" >&2; exit 2 ;;
esac
file=${WMI_DEVICES_FILE:-wmi-devices.txt}
touch "$file"
sed -i '/fingerprint scanner stand-in$/d' "$file"
[ -z "$id" ] || printf 'Win32_PnPEntity|DeviceID=USB\\%s fingerprint scanner stand-in\n' "$id" >> "$file"
