#!/usr/bin/env bash
# Stand-in for the central FTP server the Android face terminals download from: Debian's pyftpdlib on 127.0.0.1,
# one user with write access to ROOT. Runs in the foreground (start it with & and stop it by its pid).
# usage: stubs/ftp.sh ROOT [PORT=2121] [USER=ftpuser] [PASSWORD=ftppass]
set -euo pipefail
root="${1:?usage: ftp.sh ROOT [PORT] [USER] [PASSWORD]}"; port="${2:-2121}"; user="${3:-ftpuser}"; pass="${4:-ftppass}"
if ! /usr/bin/python3 -c 'import pyftpdlib' 2>/dev/null; then
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq python3-pyftpdlib >/dev/null
fi
mkdir -p "$root"
exec /usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p "$port" -w -d "$root" -u "$user" -P "$pass"
