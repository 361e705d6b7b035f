#!/usr/bin/env bash
# Runs the built installer under Mono, as the README's start command does, against fresh temp server folders.
cd "$(dirname "$0")/../bin/Debug/net48" || exit 1
pass=0; fail=0; tmp=$(mktemp -d); trap 'rm -rf "$tmp"' EXIT
check() { if eval "$2"; then pass=$((pass + 1)); else fail=$((fail + 1)); echo "FAIL: $1"; fi; }
# install FROM SERVER: starts the installer in folder FROM and types SERVER at its prompt, run through $RUN if set
install() { (cd "$1" && printf '%s\n' "$2" | MONO_IOMAP=all $RUN mono "$OLDPWD/installer.exe") > "$tmp/out" 2> "$tmp/err"; }
props() { printf '%s\n' "$@" > "$tmp/want"; cmp -s "$tmp/want" "$server/Server/config/resto.properties"; }

server="$tmp/empty"; mkdir "$server"; install . "$server"
check "new resto.properties" 'props "web-inf-lib-jar-files-allowed=Polling.jar, jsch-0.1.54.jar" "pj-sftp-username=SFTP_USERNAME" "pj-sftp-password=SFTP_PASSWORD"'
check "jars and pages copied" 'cmp jsch-0.1.54.jar "$server/Server/exploded/WEB-INF/lib/jsch-0.1.54.jar" && cmp Polling.jar "$server/Server/exploded/WEB-INF/lib/Polling.jar" && cmp PJ_ReportSender.jsp "$server/Server/exploded/service/PJ_ReportSender.jsp" && cmp PJ_Franchise_Config.jsp "$server/Server/exploded/service/PJ_Franchise_Config.jsp"'
check "Reports made and last step reached" '[ -d "$server/Server/Reports" ] && { grep -q "Successfully installed." "$tmp/out" || { grep -q PlatformNotSupportedException "$tmp/err" && grep -q Directory.GetAccessControl "$tmp/err"; }; }'

server="$tmp/existing"; mkdir -p "$server/Server/config"
printf '%s\n' "other-key=1" "web-inf-lib-jar-files-allowed=a.jar" "pj-sftp-username=old" "pj-sftp-password=secret" > "$server/Server/config/resto.properties"
edited=("other-key=1" "web-inf-lib-jar-files-allowed=a.jar, Polling.jar, jsch-0.1.54.jar" "pj-sftp-username=SFTP_USERNAME" "pj-sftp-password=SFTP_PASSWORD")
install . "$server"
check "existing resto.properties edited" 'props "${edited[@]}"'
install . "$server"
check "second install adds nothing" 'props "${edited[@]}"'

(MONO_IOMAP=all mono installer.exe < /dev/null) > "$tmp/out" 2>&1
check "no input" 'grep -q "No Path specified" "$tmp/out"'
install . "$tmp/missing"
check "missing folder" 'grep -q "No such Directory" "$tmp/out"'
mkdir "$tmp/bare" "$tmp/server"; install "$tmp/bare" "$tmp/server"
check "plug-in files missing" 'grep -q "Could not find file" "$tmp/out"'
chmod 755 "$tmp"; mkdir -p "$tmp/locked/Server/config"; touch "$tmp/locked/Server/config/resto.properties"
RUN="setpriv --reuid=65534 --regid=65534 --clear-groups" install . "$tmp/locked"
check "access denied to a non-admin user reported, no crash" 'grep -q "is denied" "$tmp/out" && ! grep -q Unhandled "$tmp/err"'

echo "$pass passed, $fail failed"
[ "$fail" -eq 0 ]
