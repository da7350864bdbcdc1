#!/usr/bin/env bash
# Lays out the stand-in macOS pieces on this machine so the programs' fixed Mac paths resolve.
# The updater runs /usr/bin/open by its absolute path: the open stand-in is put there when the
# machine has none.
stubs="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
[[ -e /usr/bin/open ]] || install -m 755 "$stubs/bin/open" /usr/bin/open
