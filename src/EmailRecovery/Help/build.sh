#!/bin/sh
# Compiles help.hhp + help.html into ../Help.chm with chmcmd (Debian package fp-utils-3.2.2).
set -e
cd "$(dirname "$0")"
chmcmd help.hhp
mv Help.chm ../Help.chm
