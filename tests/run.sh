#!/usr/bin/env bash
# Builds clog and runs each case on the built program in a fresh temporary folder.
# Ends on "N passed, N failed"; exits non-zero when any case fails.
root=$(cd "$(dirname "$0")/.." && pwd)
cd "$root" && dotnet build -nologo -v q || exit 1
clog="$root/bin/Debug/net10.0/clog.dll"
passed=0 failed=0
tmp=$(mktemp -d) && trap 'rm -rf "$tmp"; kill $base 2>/dev/null' EXIT
check() { if "$@"; then passed=$((passed + 1)); else failed=$((failed + 1)); echo "FAILED: $case"; fi; }
# Each case runs in a fresh folder of its own.
fresh() { case=$1; mkdir "$tmp/$1" && cd "$tmp/$1"; }
# Starts the device stand-in serving ./device.log on a free port of 127.0.0.1.
start_base() {
  port=$(python3 -c 'import socket; s=socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
  python3 "$root/stubs/base.py" "$port" admin secret device.log 2>/dev/null & base=$!
  until (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null || ! kill -0 $base; do sleep 0.1; done
}
dated='^-------- .* --------$'
heads() { grep -c "$dated" "$1" 2>/dev/null; }

fresh usage
check test "$(dotnet "$clog" 127.0.0.1 admin)" = "Input error : clog.exe ip user password" -a -z "$(ls -A)"

fresh logging
printf 'first page\n' > device.log; start_base; log="Clog_127.0.0.1:$port"
echo earlier > "${log}_backup_1.txt"
timeout 60 dotnet "$clog" "127.0.0.1:$port" admin secret > out & run=$!
until [ "$(heads "$log.txt")" = 1 ] || ! kill -0 $run; do sleep 0.2; done
yes 'device log' | head -n 90910 > big && mv big device.log && cp device.log big
until [ "$(heads "$log.txt")" = 2 ] || ! kill -0 $run; do sleep 0.2; done
kill $base; wait $run; rc=$?
check test $rc = 0 -a "$(cat "${log}_backup_1.txt")" = earlier -a ! -e "$log.txt"
check test "$(heads "${log}_backup_2.txt")" = 2
check cmp -s <(grep -v "$dated" "${log}_backup_2.txt") <(echo 'first page'; cat big)
check test "$(sed 's/refused .*(/refused (/' Exception)" = $'*************************\nConnection refused (127.0.0.1:'"$port)"

fresh wrong-password
printf 'page\n' > device.log; start_base
timeout 10 dotnet "$clog" "127.0.0.1:$port" admin wrong > out; rc=$?; kill $base
check test $rc = 0 -a "$(cat Exception)" = $'*************************\nThe remote server returned an error: (401) Unauthorized.'
check test -z "$(ls Clog_* 2>/dev/null)"

echo "$passed passed, $failed failed"
[ "$failed" = 0 ]
