#!/usr/bin/env bash
# Builds the nesting-kernel stand-in anpn2.c into the shared library $1 (anpn2.dll), exporting each
# function under exactly the EntryPoint of its DllImport line in src/ (on Linux .NET asks the library
# for the literal symbol "#301"). objcopy leaves alone the names that the C file doesn't define.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
wrapper="$here/../../src/ZalsaNia.Kernel.XK.PowerNest.cs"
renames=$(awk '/EntryPoint = "#/ { match($0, /"#[0-9]+"/); entry = substr($0, RSTART + 1, RLENGTH - 2) }
               entry != "" && match($0, /PN2I?_[A-Za-z]+ *\(/) { name = substr($0, RSTART, RLENGTH); sub(/ *\($/, "", name);
                                                                print "--redefine-sym " name "=" entry; entry = "" }' "$wrapper")
gcc -O2 -fPIC -Wall -c "$here/anpn2.c" -o "$1.o"
objcopy $renames "$1.o"
gcc -shared -o "$1" "$1.o" -lm
rm "$1.o"
